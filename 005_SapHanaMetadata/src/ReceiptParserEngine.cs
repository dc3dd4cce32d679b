// Stand-in for the ReceiptParser protocol engine: it keeps settings and certificates and refuses all protocol work (parses nothing).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// The engine behind the ReceiptParser component. Its protocol work is not part of this library:
	/// it keeps the settings its wrapper gives it (each setter stores its value as a setting,
	/// under the setting's name where the default value tells it (Version, Timeout), else under
	/// the setter's own name), answers them through lr ("Name" reads, "Name=Value" sets) and keeps
	/// the certificates added with R.
	/// </summary>
	internal class ReceiptParserEngine : ComponentConfig, IDisposable
	{
		private readonly List<Certificate> certificates = new List<Certificate>();

		public ReceiptParserEngine(object owner, object context)
		{
		}

		public void C(string value)
		{
			Config("Version=" + value);
		}

		public void UT(string value)
		{
			Config("UT=" + value);
		}

		public void D(string value)
		{
			Config("D=" + value);
		}

		public void n(bool value)
		{
			Config("n=" + (value ? "true" : "false"));
		}

		public void s(string value)
		{
			Config("s=" + value);
		}

		public void K(string value)
		{
			Config("K=" + value);
		}

		public void B(string value)
		{
			Config("B=" + value);
		}

		public void Ud(byte[] value)
		{
			Config("Ud=" + Convert.ToBase64String(value ?? new byte[0]));
		}

		public void UE(string value)
		{
			Config("UE=" + value);
		}

		public void Ul(int value)
		{
			Config("Ul=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void Do(int value)
		{
			Config("Do=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void m(int value)
		{
			Config("Timeout=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void A(string value)
		{
			Config("A=" + value);
		}

		public void R(Certificate certificate)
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
