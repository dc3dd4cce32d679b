namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xNE : ComponentConfig
	{
		public string X(string setting) { return Config(setting); }
	}
}
