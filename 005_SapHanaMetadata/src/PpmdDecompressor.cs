// Stand-in: PPMd (zip method 98) entries are refused (ArchiveException 199).
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The decoder of zip method 98 (PPMd, variant I), given the compressed size. There is no PPMd
	/// model here, so an entry stored this way is refused.
	/// </summary>
	internal sealed class PpmdDecompressor : Decompressor
	{
		private readonly long compressedSize;

		public PpmdDecompressor(long compressedSize)
		{
			this.compressedSize = compressedSize;
		}

		public override Stream Open(ContentStream compressed)
		{
			throw new ArchiveException(199, "PPMd (zip method 98) entries are not supported (" + compressedSize + " bytes).");
		}
	}
}
