// Stand-in: entries under PKWARE strong encryption are refused (ArchiveException 199).
namespace SapHana.Metadata
{
	/// <summary>
	/// Reads a zip entry under PKWARE strong encryption. Its decryption header and key scheme are
	/// not implemented here, so such an entry is refused when it is opened.
	/// </summary>
	internal sealed class StrongDecryptStream : ContentStream
	{
		public StrongDecryptStream(ContentStream source, byte[] password, long compressedSize, long crc, long uncompressedSize)
		{
			throw new ArchiveException(199, "Entries under PKWARE strong encryption are not supported.");
		}
	}
}
