namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xCL : ComponentConfig
	{
		public string e(string setting) { return Config(setting); }
		public void A(string certFile) { LoadServerCertFile(certFile); }
		public void P(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
