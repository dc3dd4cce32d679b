/*
 * Split turns store bytes into labelled entries for both B and n. If the text holds a "-----BEGIN
 * " marker, it is cut into PEM blocks. Otherwise it is walked as back-to-back DER SEQUENCE
 * elements, each labelled CERTIFICATE. B hands every entry to the sink. n loads the first entry
 * into current, which the getters read and D disposes. Every getter returns "" while nothing is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads certificates. A store is given as bytes (v) or text (W) with its type (t); B lists
	/// it, reporting each entry to the event sink: PEM blocks of any kind, or DER certificates one
	/// after another. n selects one encoded certificate, whose subject (q), alternative names (H),
	/// issuer (v), expiry (C), SHA-1 (R) and SHA-256 (e) thumbprints can then be read; D clears it.
	/// O is the settings call of the component.
	/// </summary>
	internal sealed class CertificateInfo : ComponentConfig
	{
		private ICertificateInfoEvents sink;
		private int storeType;
		private byte[] store;
		private X509Certificate2 current;

		public CertificateInfo()
		{
		}

		public CertificateInfo(ICertificateInfoEvents sink)
		{
			this.sink = sink;
		}

		public string O(string setting) { return Config(setting); }
		public void R(ICertificateInfoEvents value) { sink = value; }
		public void t(int type) { storeType = type; }
		public void v(byte[] data) { store = data; }
		public void W(string text) { store = text == null ? null : Encoding.UTF8.GetBytes(text); }

		public void B()
		{
			// With no store set, B returns without reporting anything.
			if (store == null) return;
			foreach (KeyValuePair<string, byte[]> entry in Split(store))
			{
				string subject = "";
				if (entry.Key == "CERTIFICATE")
				{
					try
					{
						using (X509Certificate2 cert = X509CertificateLoader.LoadCertificate(entry.Value)) subject = cert.Subject;
					}
					catch (CryptographicException)
					{
					}
				}
				// Every entry is reported, including non-certificate PEM blocks and certificates
				// that failed to load; these keep an empty subject.
				if (sink != null) sink.CollectCertificate(entry.Value, entry.Key, "", subject, false);
			}
		}

		private static List<KeyValuePair<string, byte[]>> Split(byte[] data)
		{
			List<KeyValuePair<string, byte[]>> entries = new List<KeyValuePair<string, byte[]>>();
			// The ASCII text is only searched for PEM markers; the DER walk below reads the
			// original bytes.
			string text = Encoding.ASCII.GetString(data);
			int begin = text.IndexOf("-----BEGIN ", StringComparison.Ordinal);
			if (begin >= 0)
			{
				while (begin >= 0)
				{
					// begin + 11 skips "-----BEGIN " and labelEnd finds the closing dashes, so
					// "-----BEGIN CERTIFICATE-----" gives the label "CERTIFICATE".
					int labelEnd = text.IndexOf("-----", begin + 11, StringComparison.Ordinal);
					if (labelEnd < 0) break;
					string label = text.Substring(begin + 11, labelEnd - begin - 11);
					string footer = "-----END " + label + "-----";
					int end = text.IndexOf(footer, labelEnd, StringComparison.Ordinal);
					// A header with no matching END line throws, while a BEGIN with no closing
					// dashes just ends the scan with the blocks found so far.
					if (end < 0) throw new ArchiveException(270, "Invalid PEM data: no trailer for " + label + ".");
					// labelEnd + 5 skips the five dashes that end the header.
					string body = text.Substring(labelEnd + 5, end - labelEnd - 5);
					entries.Add(new KeyValuePair<string, byte[]>(label, Convert.FromBase64String(StripHeaders(body))));
					begin = text.IndexOf("-----BEGIN ", end + footer.Length, StringComparison.Ordinal);
				}
				return entries;
			}
			int pos = 0;
			// Each element must start with the SEQUENCE tag 0x30; the walk stops at any other byte
			// or when fewer than two bytes remain.
			while (pos + 2 <= data.Length && data[pos] == 0x30)
			{
				int length = data[pos + 1];
				int header = 2;
				// In long form the low seven bits count the big-endian length bytes that follow:
				// 30 82 03 1A gives bytes=2, length=794, header=4, an entry of 798 bytes.
				if ((length & 0x80) != 0)
				{
					int bytes = length & 0x7F;
					length = 0;
					for (int i = 0; i < bytes; i++) length = (length << 8) | data[pos + 2 + i];
					header += bytes;
				}
				// An element running past the end stops the walk, and the entries already found
				// are kept.
				if (pos + header + length > data.Length) break;
				byte[] der = new byte[header + length];
				Buffer.BlockCopy(data, pos, der, 0, der.Length);
				entries.Add(new KeyValuePair<string, byte[]>("CERTIFICATE", der));
				pos += der.Length;
			}
			return entries;
		}

		private static string StripHeaders(string body)
		{
			StringBuilder b64 = new StringBuilder();
			foreach (string line in body.Split('\n'))
			{
				string l = line.Trim();
				// Lines containing a colon are PEM header fields and are dropped; the other lines
				// are joined into one base64 string.
				if (l.Length > 0 && l.IndexOf(':') < 0) b64.Append(l);
			}
			return b64.ToString();
		}

		public void n(byte[] encoded)
		{
			// The previous certificate is disposed first, so a failing load leaves current null.
			D();
			byte[] der = encoded;
			List<KeyValuePair<string, byte[]>> entries = Split(encoded);
			// PEM input uses its first block whatever the label; if Split finds nothing, the raw
			// bytes are loaded.
			if (entries.Count > 0) der = entries[0].Value;
			current = X509CertificateLoader.LoadCertificate(der);
		}

		public void D()
		{
			if (current != null) current.Dispose();
			current = null;
		}

		public string q() { return current == null ? "" : current.Subject; }
		public string v() { return current == null ? "" : current.Issuer; }

		public string C()
		{
			// NotAfter is local time; invariant culture keeps English month abbreviations.
			return current == null ? "" : current.NotAfter.ToString("dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		}

		public string R() { return current == null ? "" : current.GetCertHashString(HashAlgorithmName.SHA1); }
		public string e() { return current == null ? "" : current.GetCertHashString(HashAlgorithmName.SHA256); }

		public string H()
		{
			if (current == null) return "";
			List<string> names = new List<string>();
			foreach (X509Extension extension in current.Extensions)
			{
				X509SubjectAlternativeNameExtension san = extension as X509SubjectAlternativeNameExtension;
				if (san == null) continue;
				// Only DNS names and IP addresses are gathered, from every alternative-name
				// extension.
				foreach (string dns in san.EnumerateDnsNames()) names.Add(dns);
				foreach (System.Net.IPAddress ip in san.EnumerateIPAddresses()) names.Add(ip.ToString());
			}
			return string.Join(", ", names);
		}
	}
}
