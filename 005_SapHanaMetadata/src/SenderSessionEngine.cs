// Stand-in for the SenderSession protocol engine: it keeps settings and certificates and refuses all protocol work (sends nothing).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// The engine behind the SenderSession component. Its protocol work is not part of this library:
	/// it keeps the settings its wrapper gives it (each setter stores its value as a setting,
	/// under the setting's name where the default value tells it (EncryptionAlgorithm, MDNOptions,
	/// SignatureAlgorithm, FirewallType, Timeout, UserAgent), else under the setter's own name), answers them through lr ("Name" reads, "Name=Value" sets) and keeps
	/// the certificates added with fU.
	/// </summary>
	internal class SenderSessionEngine : ComponentConfig, IDisposable
	{
		private readonly List<Certificate> certificates = new List<Certificate>();

		public SenderSessionEngine(object owner, object context)
		{
		}

		public void O(string value)
		{
			Config("O=" + value);
		}

		public void u(string value)
		{
			Config("u=" + value);
		}

		public void uu(string value)
		{
			Config("uu=" + value);
		}

		public void H(int value)
		{
			Config("H=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void i(string value)
		{
			Config("EncryptionAlgorithm=" + value);
		}

		public void uw(string value)
		{
			Config("uw=" + value);
		}

		public void J(string value)
		{
			Config("J=" + value);
		}

		public void uf(string value)
		{
			Config("uf=" + value);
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

		public void uE(string value)
		{
			Config("uE=" + value);
		}

		public void ub(string value)
		{
			Config("SignatureAlgorithm=" + value);
		}

		public void pX(int value)
		{
			Config("FirewallType=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void uJ(string value)
		{
			Config("uJ=" + value);
		}

		public void po(int value)
		{
			Config("Timeout=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void vA(string value)
		{
			Config("vA=" + value);
		}

		public void ui(bool value)
		{
			Config("ui=" + (value ? "true" : "false"));
		}

		public void uc(bool value)
		{
			Config("uc=" + (value ? "true" : "false"));
		}

		public void Jt(string value)
		{
			Config("UserAgent=" + value);
		}

		public void fU(Certificate certificate)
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
