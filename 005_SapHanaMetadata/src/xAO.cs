namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xAO : ComponentConfig
	{
		public string u(string setting) { return Config(setting); }
	}
}
