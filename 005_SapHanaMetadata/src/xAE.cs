namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xAE : ComponentConfig
	{
		public string G(string setting) { return Config(setting); }
		public void e(string certFile) { LoadServerCertFile(certFile); }
		public void v(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
