// Stand-in for the MessageSender2 protocol engine: it keeps settings and certificates and refuses all protocol work (sends nothing).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// The engine behind the MessageSender2 component. Its protocol work is not part of this library:
	/// it keeps the settings its wrapper gives it (each setter stores its value as a setting,
	/// under the setting's name where the default value tells it (FirewallType, Timeout), else under
	/// the setter's own name), answers them through lr ("Name" reads, "Name=Value" sets) and keeps
	/// the certificates added with fU.
	/// </summary>
	internal class MessageSender2Engine : ComponentConfig, IDisposable
	{
		private readonly List<Certificate> certificates = new List<Certificate>();

		public MessageSender2Engine(object owner, object context)
		{
		}

		public void fE(int value)
		{
			Config("fE=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void wj(string value)
		{
			Config("wj=" + value);
		}

		public void pX(int value)
		{
			Config("FirewallType=" + value.ToString(CultureInfo.InvariantCulture));
		}

		public void po(int value)
		{
			Config("Timeout=" + value.ToString(CultureInfo.InvariantCulture));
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
