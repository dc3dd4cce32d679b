// Stand-in for outside engine code (EvdeFen.Sql): a set operation of two queries (UNION without
// ALL is distinct) that holds what the parser gives it.
namespace EvdeFen.Sql
{
	internal class SqlSelectUnionStatement : SqlQueryStatement
	{
		private SqlQueryStatement left;
		private SqlQueryStatement right;

		public SqlSelectUnionStatement(SqlQueryStatement left, SqlQueryStatement right, bool distinct) : base(null)
		{
			this.left = left;
			this.right = right;
			this.SetDistinct(distinct);
		}

		public SqlQueryStatement GetLeft() { return this.left; }
		public SqlQueryStatement GetRight() { return this.right; }

		public override object Clone()
		{
			SqlSelectUnionStatement copy = (SqlSelectUnionStatement)base.Clone();
			copy.left = this.left == null ? null : (SqlQueryStatement)this.left.Clone();
			copy.right = this.right == null ? null : (SqlQueryStatement)this.right.Clone();
			return copy;
		}
	}
}
