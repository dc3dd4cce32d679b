namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xEs : ComponentConfig
	{
		public string v(string setting) { return Config(setting); }
	}
}
