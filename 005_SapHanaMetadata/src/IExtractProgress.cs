namespace SapHana.Metadata
{
	/// <summary>
	/// Takes the progress of a bzip2 step: bytes done and percent.
	/// </summary>
	internal interface IExtractProgress
	{
		void OnExtractProgress(long bytesDone, int percent);
	}
}
