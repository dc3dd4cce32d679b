// Stand-in for the MessageReceiver protocol engine: it keeps settings and certificates and refuses all protocol work (receives nothing).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// The engine behind the MessageReceiver component. Its protocol work is not part of this library:
	/// it keeps the settings its wrapper gives it (each setter stores its value as a setting,
	/// under the setting's name where the default value tells it (), else under
	/// the setter's own name), answers them through lr ("Name" reads, "Name=Value" sets) and keeps
	/// the certificates added with rj.
	/// </summary>
	internal class MessageReceiverEngine : ComponentConfig, IDisposable
	{
		private readonly List<Certificate> certificates = new List<Certificate>();

		public MessageReceiverEngine(object owner, object context)
		{
		}

		public void Uf(string value)
		{
			Config("Uf=" + value);
		}

		public void UT(string value)
		{
			Config("UT=" + value);
		}

		public void UE(string value)
		{
			Config("UE=" + value);
		}

		public void rM(string value)
		{
			Config("rM=" + value);
		}

		public void UZ(bool value)
		{
			Config("UZ=" + (value ? "true" : "false"));
		}

		public void rj(Certificate certificate)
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
