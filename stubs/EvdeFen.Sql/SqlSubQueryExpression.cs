// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	internal class SqlSubQueryExpression : SqlExpression
	{
		private readonly SqlQueryStatement query;

		public SqlSubQueryExpression(SqlQueryStatement query)
		{
			this.query = query;
		}

		public SqlQueryStatement GetQuery() { return this.query; }
	}
}
