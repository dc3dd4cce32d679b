namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xNs : ComponentConfig
	{
		public string F(string setting) { return Config(setting); }
	}
}
