using System.Text;

namespace SapHana.Metadata
{
	/// <summary>Writes replayed result text (y) to the script's current output, UTF-8 encoded.</summary>
	internal sealed class ResultWriter
	{
		private readonly ExecutionContext context;

		public ResultWriter(ExecutionContext context)
		{
			this.context = context;
		}

		public void y(object text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text == null ? "" : text.ToString());
			this.context.SC().L(bytes, 0, bytes.Length);
		}
	}
}
