namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xCO : ComponentConfig
	{
		public string J(string setting) { return Config(setting); }
	}
}
