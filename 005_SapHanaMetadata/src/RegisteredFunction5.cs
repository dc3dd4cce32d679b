using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in TRIM function of local evaluation: the text without leading and trailing blanks. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction5 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			return Text(args, 0)?.Trim(' ');
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 16; }

		public override string ToString()
		{
			return "TRIM";
		}

		private static string Text(object[] args, int index)
		{
			return args.Length > index && args[index] != null ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : null;
		}
	}
}
