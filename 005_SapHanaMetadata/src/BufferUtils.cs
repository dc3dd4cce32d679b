using System;

namespace SapHana.Metadata
{
	internal static class BufferUtils
	{
		/// <summary>
		/// Copies count elements from source at sourceIndex to target at targetIndex; overlapping
		/// ranges of one array are copied as if through a temporary array.
		/// </summary>
		public static void H(Array source, int sourceIndex, Array target, int targetIndex, int count)
		{
			Array.Copy(source, sourceIndex, target, targetIndex, count);
		}

		/// <summary>
		/// Milliseconds since 1970-01-01 UTC.
		/// </summary>
		public static long aSa()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		public static long CurrentTimeMillis()
		{
			return aSa();
		}
	}
}
