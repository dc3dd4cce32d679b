namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xAg : ComponentConfig
	{
		public string n(string setting) { return Config(setting); }
	}
}
