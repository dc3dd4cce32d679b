namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xMp : ComponentConfig
	{
		public string R(string setting) { return Config(setting); }
	}
}
