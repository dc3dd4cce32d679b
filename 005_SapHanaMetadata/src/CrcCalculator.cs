namespace SapHana.Metadata
{
	/// <summary>
	/// The block CRC of bzip2 (CRC-32 over bytes taken high bit first, polynomial 0x04C11DB7): O
	/// adds a byte, m gives the CRC so far, i starts over.
	/// </summary>
	internal sealed class CrcCalculator
	{
		private static readonly uint[] Table = BuildTable();

		private uint value = 0xFFFFFFFFu;

		private static uint[] BuildTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n << 24;
				for (int bit = 0; bit < 8; bit++)
				{
					c = (c & 0x80000000u) != 0 ? (c << 1) ^ 0x04C11DB7u : c << 1;
				}
				table[n] = c;
			}
			return table;
		}

		public void i()
		{
			value = 0xFFFFFFFFu;
		}

		public void O(int data)
		{
			value = (value << 8) ^ Table[((value >> 24) ^ (uint)data) & 0xFF];
		}

		public int m()
		{
			return (int)~value;
		}
	}
}
