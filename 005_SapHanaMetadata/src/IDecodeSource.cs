namespace SapHana.Metadata
{
	/// <summary>
	/// A decoder that reads a compressed source: Reinitialize reads the stream header and the
	/// first block, GetBytesRead and GetTotalLength tell how far through the source it is.
	/// </summary>
	internal interface IDecodeSource
	{
		void Reinitialize();

		long GetBytesRead();

		long GetTotalLength();
	}
}
