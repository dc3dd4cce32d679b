/*
 * Nothing is encrypted until the first ReadByte or Read. Fill then reads the headers text and the
 * whole input into memory, and Encode builds the DER message from them. The result is kept in
 * pending and handed out from position onward. Encode makes one random content key, and
 * RecipientInfo wraps that same key for each certificate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// Reads the headers and the input as CMS EnvelopedData (AuthEnvelopedData for AES-GCM) for
	/// the recipients' certificates: the content key is sent with RSA (OAEP when the key wrap
	/// algorithm or option bit 1 asks for it, hashing with the digest algorithm), each recipient
	/// named by issuer and serial number or, when the recipient key ID setting says
	/// SubjectKeyIdentifier, by its key identifier. Encoded when first read.
	/// </summary>
	internal sealed class EncryptionStream : ContentStream {
		private readonly ContentStream input;
		private readonly string headers;
		private readonly ObjectList recipients;
		private readonly int recipientCount;
		private readonly string algorithm;
		private readonly int keyLength;
		private readonly string digestAlgorithm;
		private readonly bool bySubjectKey;
		private readonly bool oaep;
		private readonly ILogger2 logger;
		private byte[] pending;
		private int position;

		public EncryptionStream(ContentStream input, string headers, ObjectList recipients, int recipientCount, string algorithm, int keyLength, bool binaryEncoding, string digestAlgorithm, string recipientKeyId, string keyWrapAlgorithm, int options, ILogger2 logger) {
			this.input = input;
			this.headers = headers ?? "";
			this.recipients = recipients;
			this.recipientCount = recipientCount;
			// An empty or null name falls back to the default OID; any other name is turned into
			// an OID by AlgorithmNames.H, and Encode maps it back to a cipher name.
			this.algorithm = string.IsNullOrEmpty(algorithm) ? "2.16.840.1.101.3.4.1.2" : AlgorithmNames.H(algorithm);
			this.keyLength = keyLength;
			this.digestAlgorithm = digestAlgorithm ?? "";
			// Spaces are removed and case is ignored, so "subject key identifier" also selects
			// naming by key identifier.
			bySubjectKey = (recipientKeyId ?? "").Replace(" ", "").Equals("SubjectKeyIdentifier", StringComparison.OrdinalIgnoreCase);
			oaep = (keyWrapAlgorithm ?? "").ToUpperInvariant().Contains("OAEP") || (options & 1) != 0;
			this.logger = logger;
		}

		/// <summary>
		/// Dashes are dropped and case is ignored, so "SHA-384" matches; an empty or unknown name
		/// uses SHA-256.
		/// </summary>
		private HashAlgorithmName OaepHash() {
			switch (digestAlgorithm.Replace("-", "").ToLowerInvariant()) {
			case "sha1": return HashAlgorithmName.SHA1;
			case "sha384": return HashAlgorithmName.SHA384;
			case "sha512": return HashAlgorithmName.SHA512;
			default: return HashAlgorithmName.SHA256;
			}
		}

		private byte[] RecipientInfo(X509Certificate2 certificate, byte[] key) {
			byte[] keyIdentifier = null;
			// If there are several key identifier extensions, the last one wins. With none, the
			// recipient is named by issuer and serial even when bySubjectKey is set.
			foreach (X509Extension extension in certificate.Extensions) {
				if (extension is X509SubjectKeyIdentifierExtension) {
					keyIdentifier = ((X509SubjectKeyIdentifierExtension)extension).SubjectKeyIdentifierBytes.ToArray();
				}
			}
			bool subjectKey = bySubjectKey && keyIdentifier != null;
			byte[] encryptedKey;
			byte[] keyAlgorithm;
			using (RSA rsa = certificate.GetRSAPublicKey()) {
				if (rsa == null) {
					throw new ArchiveException(1000, "The recipient certificate has no RSA key.");
				}
				if (oaep) {
					HashAlgorithmName hash = OaepHash();
					encryptedKey = rsa.Encrypt(key, RSAEncryptionPadding.CreateOaep(hash));
					// The same hash identifier goes into the OAEP parameters twice: once as the
					// hash choice tagged [0], and once inside the mask generation entry tagged
					// [1].
					byte[] hashId = DetachedSignatureStream.W(hash == HashAlgorithmName.SHA1 ? 1 : hash == HashAlgorithmName.SHA384 ? 5 : hash == HashAlgorithmName.SHA512 ? 6 : 4).Encode();
					byte[] mgf = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.1.8"), hashId);
					keyAlgorithm = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.1.7"), ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Der(0xA0, hashId), ContentInfoBuilder.Der(0xA1, mgf)));
				} else {
					encryptedKey = rsa.Encrypt(key, RSAEncryptionPadding.Pkcs1);
					// Without OAEP the key is encrypted with PKCS#1 v1.5 padding, and the
					// algorithm parameters are a DER NULL (05 00).
					keyAlgorithm = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.1.1"), new byte[] { 5, 0 });
				}
			}
			byte[] identifier = subjectKey ? ContentInfoBuilder.Der(0x80, keyIdentifier) : ContentInfoBuilder.Der(0x30, certificate.IssuerName.RawData, ContentInfoBuilder.Der(0x02, certificate.SerialNumberBytes.ToArray()));
			// The RecipientInfo version is 2 when the key identifier names the recipient and 0
			// with issuer and serial.
			return ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Der(0x02, new byte[] { (byte)(subjectKey ? 2 : 0) }), identifier, keyAlgorithm, ContentInfoBuilder.Der(0x04, encryptedKey));
		}

		private byte[] Encode(byte[] plain) {
			string name = AlgorithmNames.L(algorithm);
			bool gcm = name == "AESGCM";
			// A positive keyLength sets the key size of the non-AES ciphers; otherwise 3DES takes
			// 192 bits, DES 64 and the rest 128.
			int bits = keyLength > 0 ? keyLength : name == "3DES" ? 192 : name == "DES" ? 64 : 128;
			if (name == "AES" || gcm) {
				// For AES and AES-GCM the size comes from the OID's ending instead, and keyLength
				// is ignored: the default OID ending in .2 gives 128 bits, and .42 gives 256.
				bits = algorithm.EndsWith(".22") || algorithm.EndsWith(".26") ? 192 : algorithm.EndsWith(".42") || algorithm.EndsWith(".46") ? 256 : 128;
			}
			byte[] key = RandomNumberGenerator.GetBytes(bits / 8);
			byte[] contentAlgorithm;
			byte[] encrypted;
			byte[] tag = null;
			if (gcm) {
				byte[] nonce = RandomNumberGenerator.GetBytes(12);
				encrypted = new byte[plain.Length];
				tag = new byte[16];
				// The random nonce is 12 bytes and the tag 16. The tag is not appended to the
				// ciphertext but placed in the body after the content info.
				using (AesGcm aes = new AesGcm(key, 16)) {
					aes.Encrypt(nonce, plain, encrypted, tag);
				}
				contentAlgorithm = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid(algorithm), ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Der(0x04, nonce), ContentInfoBuilder.Der(0x02, new byte[] { 16 })));
			} else {
				using (SymmetricAlgorithm cipher = name == "3DES" ? TripleDES.Create() : name == "DES" ? DES.Create() : name == "RC2" ? RC2.Create() : Aes.Create()) {
					if (name == "RC2") {
						// Only RC2 takes its key size from bits; the other ciphers take it from
						// the key.
						cipher.KeySize = bits;
					}
					cipher.Key = key;
					cipher.GenerateIV();
					cipher.Mode = CipherMode.CBC;
					cipher.Padding = PaddingMode.PKCS7;
					using (ICryptoTransform transform = cipher.CreateEncryptor()) {
						encrypted = transform.TransformFinalBlock(plain, 0, plain.Length);
					}
					byte[] parameters = ContentInfoBuilder.Der(0x04, cipher.IV);
					if (name == "RC2") {
						// Bits map to an RC2 version number: 40 gives 160, 64 gives 120, any other
						// gives 58. 160 is over 127, so a leading zero byte keeps the DER INTEGER
						// positive.
						int version = bits == 40 ? 160 : bits == 64 ? 120 : 58;
						parameters = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Der(0x02, version > 127 ? new byte[] { 0, (byte)version } : new byte[] { (byte)version }), parameters);
					}
					contentAlgorithm = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid(algorithm), parameters);
				}
			}
			List<byte[]> infos = new List<byte[]>();
			bool anySubjectKey = false;
			// Only the first recipientCount certificates are used, and never more than the list
			// holds.
			for (int index = 0; index < Math.Min(recipientCount, recipients.Count); index++) {
				Certificate certificate = (Certificate)recipients[index];
				using (X509Certificate2 loaded = DetachedSignatureStream.Load(certificate)) {
					infos.Add(RecipientInfo(loaded, key));
					anySubjectKey |= bySubjectKey;
				}
			}
			// With no certificate, or a count of zero or less, no recipient could decrypt the
			// content, so encoding fails.
			if (infos.Count == 0) {
				throw new ArchiveException(1000, "No recipient certificate was given.");
			}
			byte[] contentInfo = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.7.1"), contentAlgorithm, ContentInfoBuilder.Der(0x80, encrypted));
			// The GCM body always has version 0; the CBC body has version 2 when bySubjectKey is
			// set.
			byte[] version0 = ContentInfoBuilder.Der(0x02, new byte[] { (byte)(gcm ? 0 : anySubjectKey ? 2 : 0) });
			byte[] body = gcm
				? ContentInfoBuilder.Der(0x30, version0, ContentInfoBuilder.Der(0x31, infos.ToArray()), contentInfo, ContentInfoBuilder.Der(0x04, tag))
				: ContentInfoBuilder.Der(0x30, version0, ContentInfoBuilder.Der(0x31, infos.ToArray()), contentInfo);
			if (logger != null && logger.rp() && logger.rw() >= 2) {
				logger.So(2, "Encrypted " + plain.Length + " bytes with " + name + " for " + infos.Count + " recipient(s)", "ENCRYPT");
			}
			return ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid(gcm ? "1.2.840.113549.1.9.16.1.23" : "1.2.840.113549.1.7.3"), ContentInfoBuilder.Der(0xA0, body));
		}

		/// <summary>
		/// Encode runs only once; later calls just report whether bytes are left, so even empty
		/// input yields a non-empty message.
		/// </summary>
		private bool Fill() {
			if (pending == null) {
				MemoryStream plain = new MemoryStream();
				byte[] head = Encoding.UTF8.GetBytes(headers);
				plain.Write(head, 0, head.Length);
				byte[] buffer = new byte[65536];
				int n;
				while ((n = input.Read(buffer, 0, buffer.Length)) > 0) {
					plain.Write(buffer, 0, n);
				}
				pending = Encode(plain.ToArray());
			}
			return position < pending.Length;
		}

		/// <summary>
		/// Before the first read nothing has been encoded, so 0 is reported even though output will
		/// follow.
		/// </summary>
		public override int Available() { return pending == null ? 0 : pending.Length - position; }

		public override int ReadByte() { return Fill() ? pending[position++] : -1; }

		public override int Read(byte[] array, int offset, int length) {
			if (!Fill()) {
				return 0;
			}
			// Copies at most what is left; once position reaches the end, Read returns 0 and
			// ReadByte returns -1.
			int n = Math.Min(length, pending.Length - position);
			Array.Copy(pending, position, array, offset, n);
			position += n;
			return n;
		}

		/// <summary>
		/// Only the wrapped input is closed; bytes already in pending can still be read.
		/// </summary>
		public override void Close() { input.Close(); }
	}
}
