namespace SapHana.Metadata
{
	/// <summary>
	/// Thrown when the user stops a 7z operation; it passes through the coders unwrapped.
	/// </summary>
	internal sealed class ZipAbortException : ArchiveException
	{
		public ZipAbortException(string message) : base(message)
		{
		}
	}
}
