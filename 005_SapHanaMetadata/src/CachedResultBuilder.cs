using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A result whose columns are the select columns of a statement of constants, over the rows of
	/// a source result: B gives the source's columns, y the evaluation context (its row number
	/// moves with the rows), v whether rows are kept in the cache, L builds the columns (a
	/// constant's type is its value's type, anything else is text).
	/// </summary>
	internal class CachedResultBuilder : IResultSet
	{
		private readonly ConnectionWrapper connection;
		private readonly SqlStatement statement;
		private readonly IResultSet source;
		private MetadataAdapter sourceColumns;
		private ExecutionOptions options;
		private bool keepRows;
		private ColumnInfo[] metadata = new ColumnInfo[0];

		public CachedResultBuilder(ConnectionWrapper connection, SqlStatement statement, IResultSet source)
		{
			this.connection = connection;
			this.statement = statement;
			this.source = source;
		}

		public void B(MetadataAdapter columns)
		{
			this.sourceColumns = columns;
		}

		public void y(ExecutionOptions options)
		{
			this.options = options;
		}

		public void v(bool keepRows)
		{
			this.keepRows = keepRows;
		}

		public void L()
		{
			SqlCollection<SqlColumn> columns = statement.GetColumns() ?? new SqlCollection<SqlColumn>();
			ColumnInfo[] built = new ColumnInfo[columns.Size()];
			for (int i = 0; i < built.Length; i++)
			{
				SqlColumn column = columns.Get(i);
				SqlExpression expr = column.GetExpr();
				int dataType = expr is SqlValueExpression ? expr.Evaluate().GetDataType() : column is SqlConstantColumn ? ((SqlConstantColumn)column).Evaluate().GetDataType() : 16;
				if (dataType == -99)
				{
					dataType = 16;
				}
				string name = column.HasAlias() ? column.GetAlias() : column.GetColumnName() ?? "";
				built[i] = new MetaInfo(i, null, null, null, null, name, name, dataType, 0, DefaultSizes.P(dataType), DefaultSizes.D(dataType, DefaultSizes.P(dataType)), DefaultSizes.W(dataType), false, true, false, true, true, false, false, null, null, null);
			}
			this.metadata = built;
		}

		public bool Previous() { return source.Previous(); }

		public bool Next()
		{
			if (!source.Next())
			{
				return false;
			}
			if (options != null)
			{
				options.NextRow();
			}
			return true;
		}

		public bool Absolute(int row) { return source.Absolute(row); }
		public void Close() { source.Close(); }
		public ColumnInfo[] GetMetadata() { return metadata; }
		public object GetValue(int column) { return source.GetValue(column); }
		public object GetValue(int column, int dataType) { return source.GetValue(column, dataType); }
		public int GetColumnCount() { return metadata.Length; }
		public int GetRowsAffected() { return source.GetRowsAffected(); }
		public void AddNextPageWatcher(INextPageWatcher watcher) { source.AddNextPageWatcher(watcher); }
	}
}
