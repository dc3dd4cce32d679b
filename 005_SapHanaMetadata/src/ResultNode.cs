namespace SapHana.Metadata
{
	/// <summary>One result item of a script as it is handed to an output sink; v marks it as served from the cache.</summary>
	internal sealed class ResultNode
	{
		private readonly AttributeItem item;
		private bool cached;

		public ResultNode(AttributeItem item)
		{
			this.item = item;
		}

		public void v(bool cached)
		{
			this.cached = cached;
		}
	}
}
