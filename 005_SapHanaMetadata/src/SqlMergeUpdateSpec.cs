using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>WHEN MATCHED THEN UPDATE SET ...: each column carries its new value as its value expression.</summary>
	internal class SqlMergeUpdateSpec : SqlMergeOpSpec
	{
		private readonly SqlCollection<SqlColumn> updateColumns;

		public SqlMergeUpdateSpec(SqlCollection<SqlColumn> updateColumns)
		{
			this.updateColumns = updateColumns;
		}

		public override SqlMergeOpType GetMergeOpType() { return SqlMergeOpType.MERGE_UPDATE; }
		public SqlCollection<SqlColumn> GetUpdateColumns() { return this.updateColumns; }

		public override SqlMergeOpSpec Copy()
		{
			return new SqlMergeUpdateSpec(SqlMergeStatement.CopyList(this.updateColumns));
		}
	}
}
