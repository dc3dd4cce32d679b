namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xgN : ComponentConfig
	{
		public string uO(string setting) { return Config(setting); }
	}
}
