namespace SapHana.Metadata
{
	/// <summary>
	/// Takes the progress of a gzip step: bytes done and percent.
	/// </summary>
	internal interface ICompressProgress
	{
		void OnCompressProgress(long bytesDone, int percent);
	}
}
