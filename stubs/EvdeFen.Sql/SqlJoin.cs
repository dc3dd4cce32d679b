// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	internal class SqlJoin : System.ICloneable
	{
		private readonly JoinType type;
		private readonly SqlTable table;
		private readonly SqlConditionNode condition;
		private readonly bool each;
		private readonly bool outer;

		public SqlJoin(JoinType type, SqlTable table, SqlConditionNode condition, bool each, bool outer)
		{
			this.type = type;
			this.table = table;
			this.condition = condition;
			this.each = each;
			this.outer = outer;
		}

		public JoinType GetJoinType() { return this.type; }
		public SqlTable GetTable() { return this.table; }
		public SqlConditionNode GetCondition() { return this.condition; }
		public bool IsEach() { return this.each; }
		public bool HasOuter() { return this.outer; }
		public object Clone() { return new SqlJoin(this.type, this.table, this.condition, this.each, this.outer); }
	}
}
