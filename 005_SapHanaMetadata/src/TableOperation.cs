using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The local operation that reads one table (with its joins) for a query the model runs itself.</summary>
	internal class TableOperation : QueryOperation
	{
		private readonly SqlTable table;

		public TableOperation(IDataAccess next, QueryExecutionModel model, SqlTable table, JoinType joinKind, CancellationTracker cancel, bool distinct, IExecutionContext context)
			: base(next, model, joinKind, cancel, distinct, context)
		{
			this.table = table;
		}
	}
}
