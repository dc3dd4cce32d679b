namespace SapHana.Metadata
{
	/// <summary>
	/// The cancel flag of the queries a model runs: v clears it when a query starts, G sets it, and
	/// the running operations stop when IsCancelled turns true.
	/// </summary>
	internal class CancellationTracker
	{
		private volatile bool cancelled;

		public void v()
		{
			this.cancelled = false;
		}

		public void G()
		{
			this.cancelled = true;
		}

		public bool IsCancelled()
		{
			return this.cancelled;
		}
	}
}
