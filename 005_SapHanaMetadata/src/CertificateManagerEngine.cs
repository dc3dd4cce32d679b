// Stand-in for the CertificateManager protocol engine: it keeps settings and certificates and refuses all protocol work.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// The engine behind the CertificateManager component. Its protocol work is not part of this library:
	/// it keeps the settings its wrapper gives it (each setter stores its value as a setting,
	/// under the setting's name where the default value tells it (Version, EncryptionAlgorithm, MDNOptions, SignatureAlgorithm, FirewallType, Timeout), else under
	/// the setter's own name), answers them through lr ("Name" reads, "Name=Value" sets) and keeps
	/// the certificates added with q.
	/// </summary>
	internal class CertificateManagerEngine : ComponentConfig, IDisposable
	{
		private readonly List<Certificate> certificates = new List<Certificate>();

		public CertificateManagerEngine(object owner, object context)
		{
		}

		public void A(string value)
		{
			Config("A=" + value);
		}

		public void t(string value)
		{
			Config("t=" + value);
		}

		public void K(string value)
		{
			Config("Version=" + value);
		}

		public void H(int value)
		{
			Config("H=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void i(string value)
		{
			Config("EncryptionAlgorithm=" + value);
		}

		public void J(string value)
		{
			Config("J=" + value);
		}

		public void uT(string value)
		{
			Config("MDNOptions=" + value);
		}

		public void uM(string value)
		{
			Config("uM=" + value);
		}

		public void uS(string value)
		{
			Config("uS=" + value);
		}

		public void P(bool value)
		{
			Config("P=" + (value ? "true" : "false"));
		}

		public void u(string value)
		{
			Config("u=" + value);
		}

		public void wj(string value)
		{
			Config("wj=" + value);
		}

		public void B(string value)
		{
			Config("B=" + value);
		}

		public void ub(string value)
		{
			Config("SignatureAlgorithm=" + value);
		}

		public void pX(int value)
		{
			Config("FirewallType=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void X(int value)
		{
			Config("X=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void uJ(string value)
		{
			Config("uJ=" + value);
		}

		public void po(int value)
		{
			Config("Timeout=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void e(string value)
		{
			Config("e=" + value);
		}

		public void q(Certificate certificate)
		{
			certificates.Add(certificate);
		}

		public string lr(string setting)
		{
			return Config(setting);
		}

		public void Dispose()
		{
			certificates.Clear();
		}
	}
}
