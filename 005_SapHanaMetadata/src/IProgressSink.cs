namespace SapHana.Metadata
{
	/// <summary>
	/// The events of an archive component: progress (with the data when it goes to the event),
	/// the names of the entries, an error on an entry (the listener may set handled[0]), a prompt
	/// and a status.
	/// </summary>
	internal interface IProgressSink
	{
		void ReportProgress(byte[] data, string fileName, long bytesDone, int percent);

		void OnNames(string[] names, bool[] skip);

		void OnEntry(string message, int code, int index, string path, bool[] handled);

		void OnPrompt(int index, bool[] answer);

		void OnStatus(int status);
	}
}
