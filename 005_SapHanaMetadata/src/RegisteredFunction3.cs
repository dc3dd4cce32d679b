using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>The built-in LENGTH function of local evaluation: the number of characters, trailing blanks left out. Registered under its name (ToString).</summary>
	internal sealed class RegisteredFunction3 : IFunction
	{
		public object Evaluate(FunctionEvaluationContext context, object[] args)
		{
			string s = Text(args, 0);
			return s == null ? null : s.TrimEnd(' ').Length;
		}

		public bool IsServerSideFunction() { return false; }
		public bool IsAggregateFunction() { return false; }
		public bool IsPreEvaluatable() { return true; }
		public int GetReturnDataType() { return 11; }

		public override string ToString()
		{
			return "LENGTH";
		}

		private static string Text(object[] args, int index)
		{
			return args.Length > index && args[index] != null ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : null;
		}
	}
}
