// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	/// <summary>An operation (a + b) used as a column, with an optional name or alias.</summary>
	internal class SqlOperationColumn : SqlColumn
	{
		private readonly string name;
		private readonly SqlExpression expr;
		private readonly bool hasAlias;

		public SqlOperationColumn(SqlExpression expr) : this(null, expr, false)
		{
		}

		public SqlOperationColumn(string alias, SqlExpression expr) : this(alias, expr, alias != null)
		{
		}

		public SqlOperationColumn(string name, SqlExpression expr, bool hasAlias)
		{
			this.name = name;
			this.expr = expr;
			this.hasAlias = hasAlias;
		}

		public override string GetColumnName() { return this.name; }
		public override bool HasAlias() { return this.hasAlias; }
		public override SqlExpression GetExpr() { return this.expr; }
	}
}
