// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	/// <summary>left AND/OR right.</summary>
	internal class SqlCondition : SqlConditionNode
	{
		private readonly SqlExpression left;
		private readonly SqlLogicalOperator op;
		private readonly SqlExpression right;

		public SqlCondition(SqlExpression left, SqlLogicalOperator op, SqlExpression right)
		{
			this.left = left;
			this.op = op;
			this.right = right;
		}

		public SqlExpression GetLeft() { return this.left; }
		public SqlLogicalOperator GetLogicOp() { return this.op; }
		public SqlExpression GetRight() { return this.right; }
	}
}
