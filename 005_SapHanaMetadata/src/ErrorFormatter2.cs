/*
 * Static forwarders to MessageFormatter.i. Format builds a message string, while CreateException
 * and K both build an EvaluationException from a category, format and arguments.
 */
namespace SapHana.Metadata
{
	internal static class ErrorFormatter2
	{
		public static string Format(string format, params object[] args)
		{
			return MessageFormatter.i(format, args);
		}

		public static EvaluationException CreateException(string category, string format, params object[] args)
		{
			return MessageFormatter.i(category, format, args);
		}

		public static EvaluationException K(string category, string format, params object[] args)
		{
			return MessageFormatter.i(category, format, args);
		}
	}
}
