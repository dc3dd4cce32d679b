using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// An attribute value of a script directive. [name] stands for the value of the script variable
	/// name (an unknown variable gives ""); [[ writes a literal [. q gives the value in a run, and
	/// ToString the text as written.
	/// </summary>
	internal sealed class ExpressionValue
	{
		private readonly string text;
		private readonly DomNode node;

		public ExpressionValue(string text, DomNode node)
		{
			this.text = text ?? "";
			this.node = node;
		}

		public string q(ExecutionContext context)
		{
			StringBuilder result = new StringBuilder();
			int i = 0;
			while (i < this.text.Length)
			{
				char c = this.text[i];
				if (c == '[' && i + 1 < this.text.Length && this.text[i + 1] == '[')
				{
					result.Append('[');
					i += 2;
					continue;
				}
				int end = c == '[' ? this.text.IndexOf(']', i + 1) : -1;
				if (end < 0)
				{
					result.Append(c);
					i++;
					continue;
				}
				string name = this.text.Substring(i + 1, end - i - 1).Trim();
				result.Append(context == null ? "" : context.GetVariable(name) ?? "");
				i = end + 1;
			}
			return result.ToString();
		}

		public override string ToString()
		{
			return this.text;
		}
	}
}
