namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate; it keeps its event handler.</summary>
	internal class xgF : ComponentConfig
	{
		private readonly object handler;

		public xgF() : this(null)
		{
		}

		public xgF(object handler)
		{
			this.handler = handler;
		}

		public string uE(string setting) { return Config(setting); }
		public void uJ(string certFile) { LoadServerCertFile(certFile); }
		public void u(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
