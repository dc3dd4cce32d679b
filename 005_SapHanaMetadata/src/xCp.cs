namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xCp : ComponentConfig
	{
		public string hE(string setting) { return Config(setting); }
		public void hd(string certFile) { LoadServerCertFile(certFile); }
		public void K(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
	}
}
