namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xgs : ComponentConfig
	{
		public string m(string setting) { return Config(setting); }
		public void i(string certFile) { LoadServerCertFile(certFile); }
		public void i(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
