namespace SapHana.Metadata
{
	/// <summary>
	/// Where the 7z reader delivers the entries it decodes: NeedsUpdate tells whether an entry is
	/// wanted, OpenItemStream opens it (creating the folder when it is one), WriteData takes its
	/// bytes and FinishItem ends it with its CRC.
	/// </summary>
	internal interface ArchiveUpdateBase : IArchiveUpdater
	{
		bool NeedsUpdate(int index);

		ContentStream OpenItemStream(int index, bool isDirectory);

		void WriteData(int index, byte[] data, int start, int count);

		void FinishItem(int index, int crc);
	}
}
