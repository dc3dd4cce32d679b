namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xEN : ComponentConfig
	{
		public string R(string setting) { return Config(setting); }
	}
}
