namespace SapHana.Metadata
{
	/// <summary>
	/// What a coder writes to: the entries being extracted, the archive being written, or a buffer
	/// between two coders. GetLength is the length expected (SetReportedLength sets it),
	/// GetWrittenCount the bytes written, GetChecksum their CRC32 where the stream keeps one, and
	/// AsWriteStream gives the same sink as a ContentStream.
	/// </summary>
	internal interface IOutputStream
	{
		void Write(byte[] buffer, int offset, int count);

		void Flush();

		ContentStream AsWriteStream();

		long GetLength();

		void SetReportedLength(long length);

		long GetWrittenCount();

		int GetChecksum();
	}
}
