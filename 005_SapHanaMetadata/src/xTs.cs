namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xTs : ComponentConfig
	{
		public string i(string setting) { return Config(setting); }
	}
}
