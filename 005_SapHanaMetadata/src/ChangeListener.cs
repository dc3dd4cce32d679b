using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Receives the progress reports of a file system client (F) and passes each to the handler
	/// given at construction.
	/// </summary>
	internal sealed class ChangeListener
	{
		private readonly Action<ChangeRecord> handler;

		public ChangeListener(Action<ChangeRecord> handler)
		{
			this.handler = handler;
		}

		public void F(ChangeRecord change)
		{
			if (handler != null)
			{
				handler(change);
			}
		}
	}
}
