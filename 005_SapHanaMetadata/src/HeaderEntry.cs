namespace SapHana.Metadata
{
	/// <summary>
	/// A header read from a block of header lines: O takes the name from the line up to the colon,
	/// u sets the value and i appends a folded continuation to it.
	/// </summary>
	internal sealed class HeaderEntry : QueryParameter2
	{
		public void O(string line, int colon)
		{
			name = (line ?? "").Substring(0, colon).Trim();
		}

		public void i(string text)
		{
			value += text ?? "";
		}
	}
}
