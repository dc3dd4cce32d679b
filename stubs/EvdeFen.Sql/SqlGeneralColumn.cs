// Stand-in for outside engine code (EvdeFen.Sql): a plain column reference [table.]name [AS alias],
// with the value assigned to it in a SET or INSERT column list.
namespace EvdeFen.Sql
{
	internal class SqlGeneralColumn : SqlColumn
	{
		public SqlGeneralColumn(SqlTable table, string columnName) : base(table, columnName, null, null)
		{
		}

		public SqlGeneralColumn(string columnName, SqlExpression valueExpr) : base(null, columnName, null, valueExpr)
		{
		}

		public SqlGeneralColumn(SqlTable table, string columnName, SqlExpression valueExpr) : base(table, columnName, null, valueExpr)
		{
		}

		public SqlGeneralColumn(SqlTable table, string columnName, string alias, SqlExpression valueExpr) : base(table, columnName, alias, valueExpr)
		{
		}
	}
}
