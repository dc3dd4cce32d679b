using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// One step of a query the model runs locally: the data access it reads through, the model, the
	/// join kind it takes part in, the cancel flag, whether rows are distinct, and the context.
	/// </summary>
	internal abstract class QueryOperation
	{
		protected readonly IDataAccess next;
		protected readonly QueryExecutionModel model;
		protected readonly JoinType joinKind;
		protected readonly CancellationTracker cancel;
		protected readonly bool distinct;
		protected readonly IExecutionContext context;

		protected QueryOperation(IDataAccess next, QueryExecutionModel model, JoinType joinKind, CancellationTracker cancel, bool distinct, IExecutionContext context)
		{
			this.next = next;
			this.model = model;
			this.joinKind = joinKind;
			this.cancel = cancel;
			this.distinct = distinct;
			this.context = context;
		}
	}
}
