using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A script loaded from a file (n reads it). Running it (aSo) writes its text to the output:
	/// the text of a script is its output, the directives in it are run by the directive classes
	/// through its node K when the script has been parsed into one.
	/// </summary>
	internal sealed class CompiledScript : ScriptResult
	{
		public DomNode K;
		private readonly string path;
		private readonly string basePath;
		private string source;

		public CompiledScript(string path, string basePath)
		{
			this.path = path;
			this.basePath = basePath;
		}

		/// <summary>Reads the script's text from its file.</summary>
		public void n()
		{
			this.source = AttributeNames.uu(null, AttributeNames.J(null, this.basePath, this.path));
		}

		public override object aMI()
		{
			return this.path;
		}

		public override void aSo(ExecutionContext context)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(this.source ?? "");
			context.SC().L(bytes, 0, bytes.Length);
		}
	}
}
