namespace SapHana.Metadata
{
	/// <summary>
	/// What a coder reads from: a pack stream window, the files to be packed, or a buffer between
	/// two coders. GetLength is the length when it is known, GetWrittenCount the bytes that went
	/// through, and AsReadStream gives the same data as a ContentStream.
	/// </summary>
	internal interface IInputStream
	{
		int Read(byte[] buffer, int offset, int count);

		ContentStream AsReadStream();

		long GetLength();

		long GetWrittenCount();
	}
}
