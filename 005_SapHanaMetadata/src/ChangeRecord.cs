namespace SapHana.Metadata
{
	/// <summary>
	/// One progress report of a file system client: the direction (0 sending, 1 receiving), the
	/// bytes moved so far, the percentage done and the bytes of this step.
	/// </summary>
	internal sealed class ChangeRecord
	{
		public readonly int Direction;
		public readonly long Bytes;
		public readonly int Percent;
		public readonly byte[] Data;

		public ChangeRecord(int direction, long bytes, int percent, byte[] data)
		{
			Direction = direction;
			Bytes = bytes;
			Percent = percent;
			Data = data;
		}
	}
}
