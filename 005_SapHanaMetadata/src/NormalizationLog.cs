using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Switches of the query normalizer: v turns on the trace of each step's result on the
	/// console; O decides whether a chain of normalizers stops after a link's error.
	/// </summary>
	internal static class NormalizationLog
	{
		public static bool v = false;

		/// <summary>True (stop) when the link failed: later links would work on a half-done rewrite.</summary>
		public static bool O(Exception error)
		{
			return error != null;
		}
	}
}
