namespace SapHana.Metadata
{
	/// <summary>A configurable component: its settings; it keeps its event handler.</summary>
	internal class xEj : ComponentConfig
	{
		private readonly object handler;

		public xEj(object handler)
		{
			this.handler = handler;
		}

		public string J(string setting) { return Config(setting); }
	}
}
