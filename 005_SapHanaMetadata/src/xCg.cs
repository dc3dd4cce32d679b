namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xCg : ComponentConfig
	{
		public string u(string setting) { return Config(setting); }
		public void v(string certFile) { LoadServerCertFile(certFile); }
		public void C(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
