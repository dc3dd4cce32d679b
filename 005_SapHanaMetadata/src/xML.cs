namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xML : ComponentConfig
	{
		public string u(string setting) { return Config(setting); }
		public void O(string certFile) { LoadServerCertFile(certFile); }
		public void G(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
