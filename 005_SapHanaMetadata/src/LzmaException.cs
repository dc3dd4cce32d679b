namespace SapHana.Metadata
{
	/// <summary>
	/// LZMA data or settings that cannot be used.
	/// </summary>
	internal sealed class LzmaException : System.IO.IOException
	{
		public LzmaException(string message) : base(message)
		{
		}
	}
}
