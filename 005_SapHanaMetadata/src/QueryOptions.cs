namespace SapHana.Metadata
{
	/// <summary>
	/// How rows are written into a table: the flush mode (1 creates the target table first), the
	/// batch mode, and aql, whether the target may be created by the provider itself. J copies.
	/// </summary>
	internal class QueryOptions
	{
		private readonly int flush;
		private readonly int batch;
		public bool aql;

		public QueryOptions(int flush, int batch, bool aql)
		{
			this.flush = flush;
			this.batch = batch;
			this.aql = aql;
		}

		public QueryOptions J()
		{
			return new QueryOptions(flush, batch, aql);
		}

		public bool CheckFlush(int mode)
		{
			return this.flush == mode;
		}

		public bool CheckBatch(int mode)
		{
			return this.batch == mode;
		}
	}
}
