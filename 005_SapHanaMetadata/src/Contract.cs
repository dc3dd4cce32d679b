using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Checks of conditions the code relies on; a false condition throws InvalidOperationException.
	/// </summary>
	internal static class Contract
	{
		public static void A(bool condition, string message)
		{
			if (!condition)
			{
				throw new InvalidOperationException(message);
			}
		}

		public static void e(bool condition)
		{
			A(condition, "Condition not met.");
		}
	}
}
