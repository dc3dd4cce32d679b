using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in RTRIM function of local evaluation: the text without trailing blanks. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction7 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			return Text(args, 0)?.TrimEnd(' ');
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 16; }

		public override string ToString()
		{
			return "RTRIM";
		}

		private static string Text(object[] args, int index)
		{
			return args.Length > index && args[index] != null ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : null;
		}
	}
}
