namespace SapHana.Metadata
{
	/// <summary>
	/// G gives the LZMA distance slot of a distance: the distance itself below 4, else twice the
	/// index of its top bit plus the bit below it. LZMA2 codes its dictionary size from the slot of
	/// size minus 1.
	/// </summary>
	internal static class DictionarySizeCalc
	{
		public static int G(int distance)
		{
			uint value = (uint)distance;
			if (value < 4)
			{
				return (int)value;
			}
			int top = 31 - System.Numerics.BitOperations.LeadingZeroCount(value);
			return (top << 1) | (int)((value >> (top - 1)) & 1);
		}
	}
}
