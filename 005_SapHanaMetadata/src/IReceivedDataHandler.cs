namespace SapHana.Metadata
{
	/// <summary>Takes each block of bytes a transport receives.</summary>
	internal interface IReceivedDataHandler
	{
		void K(byte[] data);
	}
}
