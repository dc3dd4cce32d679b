using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in FLOOR function of local evaluation: the largest whole number not above the value. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction12 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			return args.Length < 1 || args[0] == null ? null : Math.Floor(Convert.ToDecimal(args[0], CultureInfo.InvariantCulture));
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 7; }

		public override string ToString()
		{
			return "FLOOR";
		}
	}
}
