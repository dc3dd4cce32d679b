namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings and SSL server certificate.</summary>
	internal class xgv : ComponentConfig
	{
		public string K(string setting) { return Config(setting); }
	}
}
