namespace SapHana.Metadata
{
	/// <summary>Takes each block of bytes a transport receives.</summary>
	internal interface Q
	{
		void K(byte[] data);
	}
}
