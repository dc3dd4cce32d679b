using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of MarkupParser. It knows no options (ResolveProperty answers ""), throws the errors
	/// reported to it (RaiseError, A) unless a parser handles them, keeps the text encoding the document
	/// declares (t(name)) and an error raised where it could not be thrown (q sets it, t()
	/// throws it once).
	/// </summary>
	internal abstract class BaseParser
	{
		private Exception pending;
		private string encoding = "utf-8";

		protected BaseParser(object settings)
		{
		}

		protected internal virtual string ResolveProperty(AttributeSettings setting)
		{
			return "";
		}

		public virtual void RaiseError(int code, string message)
		{
			throw new XmlParseException(code, message);
		}

		public void A(ArchiveException error)
		{
			this.RaiseError(error.H(), error.Message);
		}

		public void t(string encodingName)
		{
			this.encoding = string.IsNullOrEmpty(encodingName) ? "utf-8" : encodingName;
		}

		public void q(Exception error)
		{
			this.pending = error;
		}

		public void t()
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
