using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>A parenthesised list of expressions, as in IN (a, b, c) or (x, y) = (1, 2).</summary>
	internal class SqlExpressionList : SqlExpression
	{
		private readonly SqlExpression[] exprs;

		public SqlExpressionList(SqlExpression[] exprs)
		{
			this.exprs = exprs;
		}

		public SqlExpression[] GetExprList() { return this.exprs; }
	}
}
