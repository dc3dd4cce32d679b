using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes the column names of a query as the metadata spells them: a plain column whose name
	/// matches a column of its table (or of the only table read) ignoring case takes that column's
	/// spelling. The columns are given by table name.
	/// </summary>
	internal class ColumnMetadataModifier : SqlModifier
	{
		private readonly ConnectionWrapper connection;
		private readonly IndexMap<string, ColumnList> tableColumns;

		public ColumnMetadataModifier(ConnectionWrapper connection, IndexMap<string, ColumnList> tableColumns)
		{
			this.connection = connection;
			this.tableColumns = tableColumns;
		}

		protected override SqlColumn Visit(SqlColumn column)
		{
			column = base.Visit(column);
			if (column == null || column.GetType() != typeof(SqlGeneralColumn) || column.GetColumnName() == null)
			{
				return column;
			}
			ColumnList columns = null;
			if (column.GetTable() != null)
			{
				columns = tableColumns.Get(column.GetTable().GetName());
			}
			else if (tableColumns.Count == 1)
			{
				foreach (ColumnList only in tableColumns.Values)
				{
					columns = only;
				}
			}
			for (int i = 0; columns != null && i < columns.R(); i++)
			{
				string name = columns.ajU(i).GetColumnName();
				if (StringUtil.SD(name, column.GetColumnName()) && name != column.GetColumnName())
				{
					return new SqlGeneralColumn(column.GetTable(), name, column.HasAlias() ? column.GetAlias() : column.GetColumnName(), column.GetValueExpr());
				}
			}
			return column;
		}
	}
}
