/*
 * Evaluates ROUND locally on decimals: non-negative digits round to that many places, and negative
 * digits round to a power of ten, with halves going away from zero.
 */
using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in ROUND function of local evaluation: ROUND(number[, digits]), halves away from zero. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction11 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			if (args.Length < 1 || args[0] == null) return null;
			int digits = args.Length > 1 && args[1] != null ? Convert.ToInt32(args[1], CultureInfo.InvariantCulture) : 0;
			decimal v = Convert.ToDecimal(args[0], CultureInfo.InvariantCulture);
			// Decimal rounding takes at most 28 places, so larger digit counts are capped; e.g.
			// 2.345 with 2 digits gives 2.35.
			if (digits >= 0) return Math.Round(v, Math.Min(digits, 28), MidpointRounding.AwayFromZero);
			// Negative digits scale by 10^-digits: 1250 with -2 gives f = 100, 12.5 rounds to 13,
			// so the result is 1300.
			decimal f = (decimal)Math.Pow(10, -digits);
			return Math.Round(v / f, MidpointRounding.AwayFromZero) * f;
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 7; }

		public override string ToString()
		{
			return "ROUND";
		}
	}
}
