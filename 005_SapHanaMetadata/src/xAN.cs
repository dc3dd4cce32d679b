namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xAN : ComponentConfig
	{
		public string P(string setting) { return Config(setting); }
		public void K(string certFile) { LoadServerCertFile(certFile); }
		public void O(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
