namespace SapHana.Metadata
{
	/// <summary>
	/// Splits a text into tokens at any of the delimiter characters (white space when none are
	/// given), leaving out empty tokens: u tells whether a token is left, v gives the next one.
	/// </summary>
	internal sealed class PathSplitter2
	{
		private readonly string text;
		private readonly string delimiters;
		private int position;

		public PathSplitter2(string text) : this(text, " \t\n\r\f")
		{
		}

		public PathSplitter2(string text, string delimiters)
		{
			this.text = text ?? "";
			this.delimiters = delimiters ?? "";
		}

		public bool u()
		{
			SkipDelimiters();
			return position < text.Length;
		}

		public string v()
		{
			SkipDelimiters();
			if (position >= text.Length)
			{
				throw new System.InvalidOperationException("No more tokens.");
			}
			int start = position;
			while (position < text.Length && delimiters.IndexOf(text[position]) < 0)
			{
				position++;
			}
			return text.Substring(start, position - start);
		}

		private void SkipDelimiters()
		{
			while (position < text.Length && delimiters.IndexOf(text[position]) >= 0)
			{
				position++;
			}
		}
	}
}
