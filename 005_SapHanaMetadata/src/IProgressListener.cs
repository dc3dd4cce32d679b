namespace SapHana.Metadata
{
	/// <summary>
	/// Takes the output of an encoding buffer: VQ the encoded bytes as they come, xa a report
	/// (code and message).
	/// </summary>
	internal interface IProgressListener
	{
		void VQ(byte[] data);

		void xa(int code, string message);
	}
}
