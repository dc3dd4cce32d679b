// Stand-in for outside engine code (EvdeFen.Sql): a SELECT that holds what the parser or the
// project code gives it. The FROM list's first table is the main table (GetTable).
namespace EvdeFen.Sql
{
	internal class SqlSelectStatement : SqlQueryStatement
	{
		private SqlCollection<SqlTable> tables;
		private SqlConditionNode having;
		private bool fromLast;

		public SqlSelectStatement(object dialectProcessor) : base(dialectProcessor)
		{
		}

		public override SqlTable GetTable()
		{
			return this.tables != null && this.tables.Size() > 0 ? this.tables.Get(0) : null;
		}

		public override void SetTable(SqlTable table)
		{
			if (this.tables == null || this.tables.Size() == 0)
			{
				this.tables = new SqlCollection<SqlTable>();
				this.tables.Add(table);
			}
			else
			{
				this.tables.Set(0, table);
			}
		}

		public SqlCollection<SqlTable> GetTables() { return this.tables; }
		public void SetTables(SqlCollection<SqlTable> tables) { this.tables = tables; }
		public SqlConditionNode GetHavingClause() { return this.having; }
		public void SetHavingClause(SqlConditionNode having) { this.having = having; }

		/// <summary>True when the FROM clause was written after the rest of the query.</summary>
		public bool GetFromLast() { return this.fromLast; }
		public void SetFromLast(bool fromLast) { this.fromLast = fromLast; }

		public override bool IsJoinQuery()
		{
			return base.IsJoinQuery() || (this.tables != null && this.tables.Size() > 1);
		}

		public override object Clone()
		{
			SqlSelectStatement copy = (SqlSelectStatement)base.Clone();
			copy.tables = CopyOf(this.tables);
			return copy;
		}
	}
}
