namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xLy : ComponentConfig
	{
		public string L(string setting) { return Config(setting); }
		public void H(string certFile) { LoadServerCertFile(certFile); }
		public void v(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
