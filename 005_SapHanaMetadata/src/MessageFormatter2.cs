/*
 * Aliases that pass the format and arguments straight to MessageFormatter.i.
 */
namespace SapHana.Metadata
{
	internal static class MessageFormatter2
	{
		public static string H(string format, object[] args)
		{
			return MessageFormatter.i(format, args);
		}

		public static string O(string format, object[] args)
		{
			return MessageFormatter.i(format, args);
		}
	}
}
