using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>WHEN NOT MATCHED THEN INSERT: each column carries its value as its value expression.</summary>
	internal class SqlMergeInsertSpec : SqlMergeOpSpec
	{
		private readonly SqlCollection<SqlColumn> insertColumns;

		public SqlMergeInsertSpec(SqlCollection<SqlColumn> insertColumns)
		{
			this.insertColumns = insertColumns;
		}

		public override SqlMergeOpType GetMergeOpType() { return SqlMergeOpType.MERGE_INSERT; }
		public SqlCollection<SqlColumn> GetInsertColumns() { return this.insertColumns; }

		public override SqlMergeOpSpec Copy()
		{
			return new SqlMergeInsertSpec(SqlMergeStatement.CopyList(this.insertColumns));
		}
	}
}
