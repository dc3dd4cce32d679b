// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	/// <summary>table.* in a select list.</summary>
	internal class SqlWildcardColumn : SqlColumn
	{
		private readonly SqlTable table;

		public SqlWildcardColumn(SqlTable table)
		{
			this.table = table;
		}

		public override SqlTable GetTable() { return this.table; }
	}
}
