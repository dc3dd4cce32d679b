namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xTy : ComponentConfig
	{
		public string e(string setting) { return Config(setting); }
	}
}
