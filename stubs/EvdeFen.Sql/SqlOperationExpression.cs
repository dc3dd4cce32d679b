// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	internal class SqlOperationExpression : SqlExpression
	{
		private readonly SqlOperationType op;
		private readonly SqlExpression left;
		private readonly SqlExpression right;

		public SqlOperationExpression(SqlOperationType op, SqlExpression left, SqlExpression right)
		{
			this.op = op;
			this.left = left;
			this.right = right;
		}

		public SqlOperationType GetOperator() { return this.op; }
		public SqlExpression GetLeft() { return this.left; }
		public SqlExpression GetRight() { return this.right; }
	}
}
