namespace SapHana.Metadata
{
	/// <summary>
	/// Splits a path into its parts at any of the delimiter characters, skipping empty parts: P
	/// tells whether a part is left and NextToken returns it.
	/// </summary>
	internal sealed class PathSplitter
	{
		private readonly string[] parts;
		private int position;

		public PathSplitter(string text, string delimiters)
		{
			this.parts = (text ?? "").Split(delimiters.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
		}

		public bool P()
		{
			return this.position < this.parts.Length;
		}

		public string NextToken()
		{
			return this.parts[this.position++];
		}
	}
}
