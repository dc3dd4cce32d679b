// Stand-in for outside engine code (EvdeFen.Sql): an UPDATE that holds what the parser gives it.
// Its columns are the SET targets, each carrying its new value as the column's value expression.
namespace EvdeFen.Sql
{
	internal class SqlUpdateStatement : SqlStatement
	{
		private SqlCollection<SqlTable> fromClause;
		private SqlQueryStatement select;

		public SqlUpdateStatement(object dialectProcessor) : base(dialectProcessor)
		{
		}

		/// <summary>The tables of an UPDATE ... FROM clause, or null.</summary>
		public SqlCollection<SqlTable> GetFromClause() { return this.fromClause; }
		public void SetFromClause(SqlCollection<SqlTable> fromClause) { this.fromClause = fromClause; }

		/// <summary>The query the UPDATE reads its rows from, or null.</summary>
		public SqlQueryStatement GetSelect() { return this.select; }
		public void SetSelect(SqlQueryStatement select) { this.select = select; }

		public override object Clone()
		{
			SqlUpdateStatement copy = (SqlUpdateStatement)base.Clone();
			copy.fromClause = CopyOf(this.fromClause);
			return copy;
		}
	}
}
