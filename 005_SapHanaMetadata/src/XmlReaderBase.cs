using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the XML text parser: a configurable component that also keeps an error raised where
	/// it could not be thrown (wT sets it, km throws it once and clears it). Reset(true) and Dispose
	/// let go of the parse state.
	/// </summary>
	internal abstract class XmlReaderBase : MimeBase, IDisposable
	{
		private Exception pending;

		protected XmlReaderBase(object settings) : base(settings)
		{
		}

		public virtual void Reset(bool release)
		{
			this.pending = null;
		}

		public void wT(Exception error)
		{
			this.pending = error;
		}

		public void km()
		{
			Exception error = this.pending;
			if (error == null)
			{
				return;
			}
			this.pending = null;
			throw error as ArchiveException ?? new ArchiveException(error);
		}

		public void Dispose()
		{
			this.Reset(true);
		}
	}
}
