/*
 * Evaluates REPLACE locally by turning the arguments into text in the invariant culture and
 * replacing every occurrence of the second in the first.
 */
using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in REPLACE function of local evaluation: REPLACE(text, find, replacement). Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction9 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			string s = Text(args, 0);
			string find = Text(args, 1);
			if (s == null || find == null || args.Length < 3) return null;
			// An empty search text returns the input unchanged, since string.Replace rejects it; a
			// null third argument removes matches, so REPLACE('a-b', '-', NULL) gives 'ab'.
			return find.Length == 0 ? s : s.Replace(find, Text(args, 2) ?? "");
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 16; }

		public override string ToString()
		{
			return "REPLACE";
		}

		private static string Text(object[] args, int index)
		{
			return args.Length > index && args[index] != null ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : null;
		}
	}
}
