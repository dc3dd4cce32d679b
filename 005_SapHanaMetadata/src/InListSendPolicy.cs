namespace SapHana.Metadata
{
	/// <summary>
	/// How the values of an IN list or subquery may be sent to the source: in a multiple-rows
	/// context, in batches of q() rows per row-value IN (-1 for no limit, 1 for one row at a time as
	/// equalities); a size of 0 sends none.
	/// </summary>
	internal class InListSendPolicy
	{
		public enum RowContextKind
		{
			SINGLE_ROW_CONTEXT,
			MULTIPLE_ROWS_CONTEXT
		}

		private readonly RowContextKind context;
		private readonly int size;

		public InListSendPolicy(RowContextKind context, int size)
		{
			this.context = context;
			this.size = size;
		}

		public bool L()
		{
			return this.size != 0;
		}

		public bool J()
		{
			return this.context == RowContextKind.MULTIPLE_ROWS_CONTEXT;
		}

		public bool v()
		{
			return this.size == -1 || this.size > 1;
		}

		public int q()
		{
			return this.size;
		}
	}
}
