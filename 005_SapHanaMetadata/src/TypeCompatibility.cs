namespace SapHana.Metadata
{
	/// <summary>
	/// Orders data type codes by how much they can hold, for GREATEST, LEAST and EXPR: boolean,
	/// byte, short, int, long, decimal, float, double, then date, timestamp, then text. An unknown
	/// type (-99) ranks lowest.
	/// </summary>
	internal static class TypeCompatibility
	{
		private static readonly int[] Order = { 3, 2, 10, 11, 12, 7, 21, 15, 8, 17, 5, 6, 9, 1, 16 };

		internal static int Rank(int dataType)
		{
			return System.Array.IndexOf(Order, dataType);
		}

		public static bool ShouldPromote(int current, int next)
		{
			return Rank(next) > Rank(current);
		}
	}
}
