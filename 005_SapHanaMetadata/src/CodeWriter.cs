using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes code for the directives of a script. This base writer only lists the directives it is
	/// given (aSQ), one per line; CSharpWriter writes C# that builds and runs them.
	/// </summary>
	internal class CodeWriter
	{
		protected readonly StringBuilder code = new StringBuilder();

		public void aSQ(string directiveName)
		{
			this.code.Append(directiveName).Append('\n');
		}

		public override string ToString()
		{
			return this.code.ToString();
		}
	}
}
