namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xTN : ComponentConfig
	{
		public string y(string setting) { return Config(setting); }
		public void m(string certFile) { LoadServerCertFile(certFile); }
		public void O(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
