namespace SapHana.Metadata
{
	/// <summary>
	/// A running CRC-32 of zip entries: jw adds bytes, oS gives the CRC so far. G is one step of
	/// the CRC over a byte, as the zip password keys use it.
	/// </summary>
	internal sealed class ChecksumAccumulator
	{
		private readonly Crc32 crc = new Crc32();

		public static uint G(uint crc, byte value)
		{
			return Crc32.hra[(crc ^ value) & 0xFF] ^ (crc >> 8);
		}

		public void jw(byte[] buffer, int offset, int count)
		{
			crc.i(buffer, (uint)offset, (uint)count);
		}

		public long oS()
		{
			return crc.q();
		}
	}
}
