namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xLg : ComponentConfig
	{
		public string H(string setting) { return Config(setting); }
	}
}
