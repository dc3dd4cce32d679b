using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in CONCAT function of local evaluation: the texts joined; null when one is null. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction8 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (object a in args)
			{
				if (a == null) return null;
				sb.Append(Convert.ToString(a, CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 16; }

		public override string ToString()
		{
			return "CONCAT";
		}
	}
}
