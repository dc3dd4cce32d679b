/*
 * Evaluates SUBSTRING locally, clamping start and length to the text so that out-of-range values
 * give an empty or shortened string instead of an error.
 */
using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in SUBSTRING function of local evaluation: SUBSTRING(text, start[, length]) with a 1-based start. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction4 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			string s = Text(args, 0);
			if (s == null || args.Length < 2 || args[1] == null) return null;
			// A start below 1 counts as 1, then becomes 0-based; e.g. starts 0 and 1 both begin at
			// the first character.
			int start = Math.Max(Convert.ToInt32(args[1], CultureInfo.InvariantCulture), 1) - 1;
			// A start past the end returns an empty string before Substring could throw.
			if (start >= s.Length) return "";
			// A missing length takes the rest, and a negative one gives an empty string; e.g.
			// 'abcdef', 3, 10 gives 'cdef'.
			int count = args.Length > 2 && args[2] != null ? Math.Max(Convert.ToInt32(args[2], CultureInfo.InvariantCulture), 0) : s.Length;
			return s.Substring(start, Math.Min(count, s.Length - start));
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 16; }

		public override string ToString()
		{
			return "SUBSTRING";
		}

		private static string Text(object[] args, int index)
		{
			return args.Length > index && args[index] != null ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : null;
		}
	}
}
