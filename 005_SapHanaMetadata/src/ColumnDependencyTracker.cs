using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Points the column references of a query at the names a column has in the cache: K records a
	/// column of a table, q its alias; Modify then renames every reference to a recorded column of
	/// a table of the query (the output name stays the one the query used).
	/// </summary>
	internal class ColumnDependencyTracker : SqlModifier
	{
		private readonly Dictionary<string, string> aliases = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, List<string>> tablesByColumn = new Dictionary<string, List<string>>(System.StringComparer.OrdinalIgnoreCase);

		public void K(string catalog, string schema, string table, string column)
		{
			List<string> tables;
			if (!tablesByColumn.TryGetValue(column, out tables))
			{
				tables = new List<string>();
				tablesByColumn[column] = tables;
			}
			tables.Add(table);
		}

		public void q(string catalog, string schema, string table, string column, string alias)
		{
			aliases[table + "[" + column + "]"] = alias;
		}

		protected override SqlColumn Visit(SqlColumn column)
		{
			column = base.Visit(column);
			if (column == null || column.GetType() != typeof(SqlGeneralColumn) || column.GetColumnName() == null)
			{
				return column;
			}
			string table = column.GetTable() == null ? null : column.GetTable().GetName();
			List<string> tables;
			if (table == null && tablesByColumn.TryGetValue(column.GetColumnName(), out tables) && tables.Count == 1)
			{
				table = tables[0];
			}
			string alias;
			if (table == null || !aliases.TryGetValue(table + "[" + column.GetColumnName() + "]", out alias))
			{
				return column;
			}
			return new SqlGeneralColumn(column.GetTable(), alias, column.HasAlias() ? column.GetAlias() : column.GetColumnName(), column.GetValueExpr());
		}
	}
}
