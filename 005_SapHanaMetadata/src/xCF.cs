namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xCF : ComponentConfig
	{
		public string L(string setting) { return Config(setting); }
	}
}
