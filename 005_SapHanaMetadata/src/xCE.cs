namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xCE : ComponentConfig
	{
		public string O(string setting) { return Config(setting); }
	}
}
