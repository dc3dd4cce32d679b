namespace SapHana.Metadata
{
	/// <summary>The owner an EdiWriter reports to: errors, validation events and the bytes it writes.</summary>
	internal interface IEdiComponent
	{
		void ReportError(int code, string message);

		void NotifyError(int code, string message, int position, string segmentId, string elementPosition, string componentPosition, int elementIndex);

		void OnDataWritten(byte[] data);
	}
}
