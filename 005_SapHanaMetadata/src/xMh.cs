namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xMh : ComponentConfig
	{
		public string A(string setting) { return Config(setting); }
		public void m(string certFile) { LoadServerCertFile(certFile); }
		public void C(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
