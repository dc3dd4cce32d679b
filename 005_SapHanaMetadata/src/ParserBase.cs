using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of XmlParser. It knows no options (ProcessOption answers ""), throws the errors reported
	/// to it (OnError, O) unless a parser handles them, and keeps an error raised where it could not
	/// be thrown (u sets it, i throws it once). kbl and kbm are the path and base directory of the
	/// document being parsed, which the nodes built by the parser carry.
	/// </summary>
	internal abstract class ParserBase
	{
		private Exception pending;
		public string kbl = "";
		public string kbm = "";

		protected ParserBase(object settings)
		{
		}

		protected internal virtual string ProcessOption(OptionReader args)
		{
			return "";
		}

		public virtual void OnError(int code, string message)
		{
			throw new ArchiveException(code, message);
		}

		public void O(ArchiveException error)
		{
			this.OnError(error.H(), error.Message);
		}

		public void u(Exception error)
		{
			this.pending = error;
		}

		public void i()
		{
			Exception error = this.pending;
			if (error == null)
			{
				return;
			}
			this.pending = null;
			throw error as ArchiveException ?? new ArchiveException(error);
		}
	}
}
