namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xEO : ComponentConfig
	{
		public string u(string setting) { return Config(setting); }
		public void G(string certFile) { LoadServerCertFile(certFile); }
		public void H(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
