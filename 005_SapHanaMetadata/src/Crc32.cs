namespace SapHana.Metadata
{
	/// <summary>
	/// The CRC-32 of zip, 7z and gzip (reflected, polynomial 0xEDB88320): i(data, offset, count)
	/// (or q(data, offset, count)) adds bytes, q() gives the CRC of the bytes so far, i() starts over. hra is the byte table,
	/// which the LZMA match finder also hashes with.
	/// </summary>
	internal sealed class Crc32
	{
		public static readonly uint[] hra = BuildTable();

		private uint value = 0xFFFFFFFFu;

		private static uint[] BuildTable()
		{
			uint[] table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int bit = 0; bit < 8; bit++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}

		public void i()
		{
			value = 0xFFFFFFFFu;
		}

		public void i(byte[] data, uint offset, uint count)
		{
			uint crc = value;
			for (uint index = 0; index < count; index++)
			{
				crc = hra[(crc ^ data[offset + index]) & 0xFF] ^ (crc >> 8);
			}
			value = crc;
		}

		public void q(byte[] data, int offset, int count)
		{
			i(data, (uint)offset, (uint)count);
		}

		public void i(byte data)
		{
			value = hra[(value ^ data) & 0xFF] ^ (value >> 8);
		}

		public uint q()
		{
			return value ^ 0xFFFFFFFFu;
		}
	}
}
