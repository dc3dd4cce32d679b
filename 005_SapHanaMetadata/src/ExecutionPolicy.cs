namespace SapHana.Metadata
{
	/// <summary>
	/// How a query-execution model runs: e whether query slices run on threads of their own, H how
	/// many statements one slice holds (0 or less for no limit), Si whether a cancel goes down the
	/// data-access chain, and the engine's cache size set by B (-1 for its default). n is the
	/// default: slices run one after the other, ten statements a slice, cancels passed down.
	/// </summary>
	internal class ExecutionPolicy
	{
		public static readonly ExecutionPolicy n = new ExecutionPolicy(false, 10, true);

		private readonly bool concurrent;
		private readonly int statementsPerSlice;
		private readonly bool passCancel;
		private int cacheSize = -1;

		public ExecutionPolicy(bool concurrent, int statementsPerSlice, bool passCancel)
		{
			this.concurrent = concurrent;
			this.statementsPerSlice = statementsPerSlice;
			this.passCancel = passCancel;
		}

		public bool e()
		{
			return concurrent;
		}

		public int H()
		{
			return statementsPerSlice;
		}

		public bool Si()
		{
			return passCancel;
		}

		public void B(int size)
		{
			this.cacheSize = size;
		}
	}
}
