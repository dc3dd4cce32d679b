using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Names the unnamed function columns of a select list after their function, with a number
	/// added when the name is taken (COUNT, COUNT1, ...), so every result column has a name.
	/// </summary>
	internal class SelectColumnsModifier : SqlModifier
	{
		protected override bool Modify(SqlStatement statement)
		{
			bool changed = false;
			SqlCollection<SqlColumn> columns = statement is SqlQueryStatement ? statement.GetColumns() : null;
			if (columns != null)
			{
				HashSet<string> names = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
				foreach (SqlColumn column in columns)
				{
					if (column != null && (column.HasAlias() || !(column is SqlFormulaColumn)) && column.GetAlias() != null)
					{
						names.Add(column.GetAlias());
					}
				}
				for (int i = 0; i < columns.Size(); i++)
				{
					SqlFormulaColumn formula = columns.Get(i) as SqlFormulaColumn;
					if (formula == null || formula.HasAlias())
					{
						continue;
					}
					string alias = formula.GetColumnName();
					for (int n = 1; names.Contains(alias); n++)
					{
						alias = formula.GetColumnName() + n;
					}
					names.Add(alias);
					columns.Set(i, new SqlFormulaColumn(formula.GetColumnName(), alias, formula.GetParameters(), true, formula.GetOverClause()));
					changed = true;
				}
			}
			return base.Modify(statement) || changed;
		}
	}
}
