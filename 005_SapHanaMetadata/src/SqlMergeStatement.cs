using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// MERGE INTO target USING source ON condition WHEN ... : the target is the statement's table.
	/// </summary>
	internal class SqlMergeStatement : SqlStatement
	{
		private SqlTable sourceTable;
		private SqlConditionNode searchCondition;
		private SqlCollection<SqlMergeOpSpec> mergeOpSpec;

		public SqlMergeStatement(object dialectProcessor, SqlTable sourceTable, SqlConditionNode searchCondition, SqlCollection<SqlMergeOpSpec> mergeOpSpec)
			: base(dialectProcessor)
		{
			this.sourceTable = sourceTable;
			this.searchCondition = searchCondition;
			this.mergeOpSpec = mergeOpSpec;
		}

		public SqlTable GetSourceTable() { return this.sourceTable; }
		public void SetSourceTable(SqlTable sourceTable) { this.sourceTable = sourceTable; }
		public SqlConditionNode GetSearchCondition() { return this.searchCondition; }
		public void SetConditionNode(SqlConditionNode searchCondition) { this.searchCondition = searchCondition; }
		public SqlCollection<SqlMergeOpSpec> GetMergeOpSpec() { return this.mergeOpSpec; }

		/// <summary>The WHEN clauses are copied too, so their column lists can be edited on the copy.</summary>
		public override object Clone()
		{
			SqlMergeStatement copy = (SqlMergeStatement)base.Clone();
			if (this.mergeOpSpec != null)
			{
				copy.mergeOpSpec = new SqlCollection<SqlMergeOpSpec>();
				for (int i = 0; i < this.mergeOpSpec.Size(); i++)
					copy.mergeOpSpec.Add(this.mergeOpSpec.Get(i).Copy());
			}
			return copy;
		}

		internal static SqlCollection<SqlColumn> CopyList(SqlCollection<SqlColumn> list)
		{
			return CopyOf(list);
		}
	}
}
