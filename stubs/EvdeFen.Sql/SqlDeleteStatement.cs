// Stand-in for outside engine code (EvdeFen.Sql): a DELETE that holds what the parser gives it:
// the target table, the WHERE condition and a query the rows to delete are read from.
namespace EvdeFen.Sql
{
	internal class SqlDeleteStatement : SqlStatement
	{
		private SqlQueryStatement select;

		public SqlDeleteStatement(object dialectProcessor) : base(dialectProcessor)
		{
		}

		/// <summary>The query the DELETE reads its rows from, or null.</summary>
		public SqlQueryStatement GetSelect() { return this.select; }
		public void SetSelect(SqlQueryStatement select) { this.select = select; }
	}
}
