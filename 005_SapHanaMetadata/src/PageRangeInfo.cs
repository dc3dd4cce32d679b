namespace SapHana.Metadata
{
	/// <summary>A range of a page blob, from and to a byte offset; m tells whether it was cleared.</summary>
	internal sealed class PageRangeInfo
	{
		private readonly long first;
		private readonly long last;
		private readonly bool cleared;

		public PageRangeInfo(long first, long last, bool cleared)
		{
			this.first = first;
			this.last = last;
			this.cleared = cleared;
		}

		public bool m()
		{
			return cleared;
		}

		public override string ToString()
		{
			return first + "-" + last;
		}
	}
}
