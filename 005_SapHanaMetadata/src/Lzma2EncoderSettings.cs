namespace SapHana.Metadata
{
	/// <summary>
	/// LZMA2 encoder settings: u sets the dictionary size (4 KiB to 768 MiB, else LzmaException), A
	/// gives it, P gives the mode (2, LZMA-coded chunks; 0 would mean stored chunks only).
	/// </summary>
	internal sealed class Lzma2EncoderSettings
	{
		public const int MinDictionarySize = 4096;
		public const int MaxDictionarySize = (1 << 29) + (1 << 28);

		private int dictionarySize = 1 << 23;
		private int mode = 2;

		public void u(int size)
		{
			if (size < MinDictionarySize || size > MaxDictionarySize)
			{
				throw new LzmaException("Unsupported LZMA2 dictionary size " + size + ".");
			}
			dictionarySize = size;
		}

		public int A()
		{
			return dictionarySize;
		}

		public int P()
		{
			return mode;
		}
	}
}
