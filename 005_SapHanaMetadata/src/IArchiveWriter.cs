namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a zip archive entry by entry: hb sets the offset of the archive's first byte, VE
	/// whether local headers get their sizes rewritten once known (where the output can seek), VZ
	/// the archive comment, Vd forces Zip64, Vh the deflate level; VV starts an entry, Yh takes its
	/// data, Vx ends it; VI writes the central directory and xo closes the output.
	/// </summary>
	internal interface IArchiveWriter
	{
		void hb(long startingOffset);

		void VE(bool rewriteHeaders);

		void VZ(string comment);

		void Vd(bool zip64);

		void Vh(int level);

		void VV(EntryHeader header);

		void Yh(byte[] buffer, int offset, int count);

		void Vx();

		void VI();

		void xo();
	}
}
