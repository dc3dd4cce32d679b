using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Replaces the * and table.* columns of a SELECT with the columns of the tables read, in
	/// table order, from the statement's connection. The query is copied first; a query without a
	/// star is returned as it is.
	/// </summary>
	internal static class AsteriskExpander
	{
		public static SqlParser m(SqlParser parser, QueryStatementBase statement)
		{
			SqlQueryStatement select = parser.GetSelect();
			if (!(select is SqlSelectStatement) || !select.IsAsteriskQuery())
			{
				return parser;
			}
			SqlSelectStatement copy = (SqlSelectStatement)select.Clone();
			SqlCollection<SqlColumn> expanded = new SqlCollection<SqlColumn>();
			SqlCollection<SqlTable> tables = SqlUtilities.GetSourceTables(copy);
			foreach (SqlColumn column in copy.GetColumns())
			{
				bool star = column is SqlWildcardColumn || "*".Equals(column.GetColumnName());
				if (!star)
				{
					expanded.Add(column);
					continue;
				}
				foreach (SqlTable table in tables)
				{
					if (column.GetTable() != null && !StringUtil.SD(column.GetTable().GetAlias(), table.GetAlias()) && !StringUtil.SD(column.GetTable().GetName(), table.GetName()))
					{
						continue;
					}
					foreach (ColumnInfo info in statement.g.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName()) ?? new ColumnInfo[0])
					{
						expanded.Add(new SqlGeneralColumn(column.GetTable() ?? (tables.Size() > 1 ? table : null), info.GetColumnName()));
					}
				}
			}
			copy.SetColumns(expanded);
			return new SqlParser(copy);
		}
	}
}
