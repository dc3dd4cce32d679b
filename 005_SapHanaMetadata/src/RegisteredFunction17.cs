using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in NOW function of local evaluation: the current local date and time. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction17 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			return DateTime.Now;
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return false; }
		public int GetReturnDataType() { return 6; }

		public override string ToString()
		{
			return "NOW";
		}
	}
}
