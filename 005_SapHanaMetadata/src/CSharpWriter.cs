using System;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes C# for the directives of a script: aMh appends text, H gives the expression that
	/// constructs a directive (new Type(arguments) with each argument as a C# literal), L appends
	/// it, D appends the name of the run's context, aSb starts a line tagged with the script node,
	/// O ends the line and F ends a statement.
	/// </summary>
	internal sealed class CSharpWriter : CodeWriter
	{
		private const string ContextName = "context";

		public CSharpWriter aMh(string text)
		{
			this.code.Append(text);
			return this;
		}

		public CSharpWriter aSb(DomNode node)
		{
			this.code.Append("// ").Append(node);
			return this;
		}

		public CSharpWriter O()
		{
			this.code.Append('\n');
			return this;
		}

		public CSharpWriter F()
		{
			this.code.Append(";\n");
			return this;
		}

		public CSharpWriter D()
		{
			this.code.Append(ContextName);
			return this;
		}

		public string H(string typeName, params object[] arguments)
		{
			StringBuilder call = new StringBuilder("new ").Append(typeName).Append('(');
			for (int i = 0; i < arguments.Length; i++)
			{
				call.Append(i == 0 ? "" : ", ").Append(Literal(arguments[i]));
			}
			return call.Append(')').ToString();
		}

		public CSharpWriter L(string typeName, object[] arguments)
		{
			return this.aMh(this.H(typeName, arguments));
		}

		/// <summary>A call text such as "getFileBeingParsed()" is written as code, other text as a string literal.</summary>
		private static string Literal(object value)
		{
			if (value == null)
			{
				return "null";
			}
			if (value is bool)
			{
				return (bool)value ? "true" : "false";
			}
			if (value is int || value is long)
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture) + (value is long ? "L" : "");
			}
			string text = value.ToString();
			if (text.EndsWith("()") && text.IndexOf(' ') < 0)
			{
				return text;
			}
			StringBuilder literal = new StringBuilder("\"");
			foreach (char c in text)
			{
				switch (c)
				{
					case '\\': literal.Append("\\\\"); break;
					case '"': literal.Append("\\\""); break;
					case '\n': literal.Append("\\n"); break;
					case '\r': literal.Append("\\r"); break;
					case '\t': literal.Append("\\t"); break;
					default: literal.Append(c); break;
				}
			}
			return literal.Append('"').ToString();
		}
	}
}
