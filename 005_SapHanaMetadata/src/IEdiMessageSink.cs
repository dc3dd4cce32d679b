namespace SapHana.Metadata
{
	/// <summary>Receives the errors and the file contents of a secure EDI exchange.</summary>
	internal interface IEdiMessageSink
	{
		void ReportError(int code, string message);

		void WriteFile(string name, byte[] data);
	}
}
