using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in COALESCE function of local evaluation: the first argument that is not null. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction16 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			foreach (object a in args)
			{
				if (a != null) return a;
			}
			return null;
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 16; }

		public override string ToString()
		{
			return "COALESCE";
		}
	}
}
