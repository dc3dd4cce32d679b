namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xNN : ComponentConfig
	{
		public string C(string setting) { return Config(setting); }
	}
}
