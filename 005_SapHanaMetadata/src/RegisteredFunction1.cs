using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in UPPER function of local evaluation: the text in upper case. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction1 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			return Text(args, 0)?.ToUpperInvariant();
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 16; }

		public override string ToString()
		{
			return "UPPER";
		}

		private static string Text(object[] args, int index)
		{
			return args.Length > index && args[index] != null ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : null;
		}
	}
}
