/*
 * Evaluates POWER locally in double arithmetic, so it reports data type 8, while the ABS, ROUND,
 * FLOOR, CEILING and MOD functions shown here report 7.
 */
using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in POWER function of local evaluation: POWER(base, exponent). Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction15 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			// Fewer than two arguments, or a null one, yields null; otherwise both convert with
			// the invariant culture, e.g. POWER(2, 10) gives 1024.0.
			return args.Length < 2 || args[0] == null || args[1] == null ? null : Math.Pow(Convert.ToDouble(args[0], CultureInfo.InvariantCulture), Convert.ToDouble(args[1], CultureInfo.InvariantCulture));
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 8; }

		public override string ToString()
		{
			return "POWER";
		}
	}
}
