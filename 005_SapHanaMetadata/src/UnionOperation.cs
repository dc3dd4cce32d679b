using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The local operation that unites the rows of the two queries of a UNION.</summary>
	internal class UnionOperation : QueryOperation
	{
		private readonly SqlSelectUnionStatement union;

		public UnionOperation(IDataAccess next, QueryExecutionModel model, SqlSelectUnionStatement union, JoinType joinKind, CancellationTracker cancel, bool distinct, IExecutionContext context)
			: base(next, model, joinKind, cancel, distinct, context)
		{
			this.union = union;
		}
	}
}
