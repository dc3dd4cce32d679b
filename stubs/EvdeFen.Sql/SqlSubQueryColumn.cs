// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	internal class SqlSubQueryColumn : SqlColumn
	{
		private readonly SqlSubQueryExpression expr;

		public SqlSubQueryColumn(SqlSubQueryExpression expr)
		{
			this.expr = expr;
		}

		public override SqlExpression GetExpr() { return this.expr; }
	}
}
