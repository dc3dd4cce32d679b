// Stand-in for outside engine code (EvdeFen.Sql): an INSERT (or UPSERT) that holds what the
// parser gives it: the target table, the column list and the query that supplies the rows.
namespace EvdeFen.Sql
{
	internal class SqlXsertStatement : SqlStatement
	{
		private SqlQueryStatement select;

		public SqlXsertStatement(object dialectProcessor) : base(dialectProcessor)
		{
		}

		/// <summary>The INSERT ... SELECT query, or null for a VALUES insert.</summary>
		public SqlQueryStatement GetSelect() { return this.select; }
		public void SetSelect(SqlQueryStatement select) { this.select = select; }
	}
}
