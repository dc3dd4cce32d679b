using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in ABS function of local evaluation: the absolute value. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction10 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			return args.Length < 1 || args[0] == null ? null : Math.Abs(Convert.ToDecimal(args[0], CultureInfo.InvariantCulture));
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 7; }

		public override string ToString()
		{
			return "ABS";
		}
	}
}
