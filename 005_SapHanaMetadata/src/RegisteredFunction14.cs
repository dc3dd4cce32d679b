using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in MOD function of local evaluation: MOD(a, b), the remainder; a itself when b is 0. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction14 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			if (args.Length < 2 || args[0] == null || args[1] == null) return null;
			decimal d = Convert.ToDecimal(args[1], CultureInfo.InvariantCulture);
			return d == 0 ? Convert.ToDecimal(args[0], CultureInfo.InvariantCulture) : Convert.ToDecimal(args[0], CultureInfo.InvariantCulture) % d;
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 7; }

		public override string ToString()
		{
			return "MOD";
		}
	}
}
