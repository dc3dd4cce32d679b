namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xMg : ComponentConfig
	{
		public string A(string setting) { return Config(setting); }
	}
}
