// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	internal class SqlConditionNot : SqlConditionNode
	{
		private readonly SqlExpression condition;

		public SqlConditionNot(SqlExpression condition)
		{
			this.condition = condition;
		}

		public SqlExpression GetCondition() { return this.condition; }
	}
}
