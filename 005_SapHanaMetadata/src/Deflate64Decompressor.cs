// Stand-in: Deflate64 (zip method 9) entries are refused (ArchiveException 199).
using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The decoder of zip method 9 (Deflate64). The platform's inflater handles only deflate, so an
	/// entry stored this way is refused.
	/// </summary>
	internal sealed class Deflate64Decompressor : Decompressor
	{
		public override Stream Open(ContentStream compressed)
		{
			throw new ArchiveException(199, "Deflate64 (zip method 9) entries are not supported.");
		}
	}
}
