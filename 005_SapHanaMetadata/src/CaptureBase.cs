namespace SapHana.Metadata
{
	/// <summary>
	/// Watches the values of a JSON stream as it is read: BeginCapture when an element starts at the
	/// given path, EndCapture with its value (null for a container) when it ends.
	/// </summary>
	internal interface CaptureBase
	{
		void BeginCapture(TextBuilder path);
		void EndCapture(TextBuilder path, string value);
	}
}
