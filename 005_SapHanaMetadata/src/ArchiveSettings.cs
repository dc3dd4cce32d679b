namespace SapHana.Metadata
{
	/// <summary>
	/// The listener a tar component is given: Sf takes its progress (the data when it goes to the
	/// event, the file name, the bytes done and the percent).
	/// </summary>
	internal interface ArchiveSettings
	{
		void Sf(byte[] data, string fileName, long bytesDone, int percent);
	}
}
