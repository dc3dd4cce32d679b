/*
 * Builds EvaluationException values by handing a category, a format and its arguments, plus an
 * optional inner exception, to MessageFormatter; G and i without an inner exception make the same
 * call.
 */
using System;

namespace SapHana.Metadata
{
	internal static class ErrorFactory
	{
		public static EvaluationException G(string category, string format, object[] args)
		{
			return MessageFormatter.i(category, format, args);
		}

		public static EvaluationException G(string category, string format, Exception inner, object[] args)
		{
			return MessageFormatter.G(category, format, inner, args);
		}

		public static EvaluationException i(string category, string format, object[] args)
		{
			return MessageFormatter.i(category, format, args);
		}
	}
}
