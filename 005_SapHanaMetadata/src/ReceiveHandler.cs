namespace SapHana.Metadata
{
	/// <summary>Takes the bytes a transport receives, as a range of a buffer.</summary>
	internal interface ReceiveHandler
	{
		bool Write(byte[] b, int off, int len);
	}
}
