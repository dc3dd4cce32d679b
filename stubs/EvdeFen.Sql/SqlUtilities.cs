// Stand-in for outside engine code (EvdeFen.Sql): checks and lookups over statement trees and
// table names. The cache's own tables are its metadata tables (sys_tables, sys_sps,
// sys_tablecolumns, sys_spparams), temporary tables start with '#', and "#dummy" is the engine's
// one-row table for queries without a FROM clause.
using System;
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal static class SqlUtilities
	{
		private static readonly string[] CacheTables = { "sys_tables", "sys_sps", "sys_tablecolumns", "sys_spparams" };
		private static readonly string[] Aggregations = { "COUNT", "SUM", "AVG", "MIN", "MAX", "STDDEV", "STDDEV_POP", "STDDEV_SAMP", "VAR", "VAR_POP", "VAR_SAMP", "VARIANCE", "MEDIAN", "GROUP_CONCAT", "STRING_AGG" };
		private const string DummyTable = "#dummy";

		public static bool IsCacheTable(string name)
		{
			return name != null && Array.Exists(CacheTables, t => t.Equals(name.Trim('[', ']', '"'), StringComparison.OrdinalIgnoreCase));
		}

		public static bool IsTempTable(string name)
		{
			return name != null && name.Trim('[', '"').StartsWith("#", StringComparison.Ordinal) && !IsDummyTable(name);
		}

		public static bool IsDummyTable(string name)
		{
			return name != null && name.Trim('[', ']', '"').Equals(DummyTable, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>No table at all, or the one-row table that stands for none.</summary>
		public static bool IsNoTable(string name)
		{
			return string.IsNullOrEmpty(name) || IsDummyTable(name);
		}

		public static bool IsKnownAggragation(string functionName)
		{
			return functionName != null && Array.Exists(Aggregations, a => a.Equals(functionName.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>A named table without subquery, nested join, function or join.</summary>
		public static bool IsSimpleTable(SqlTable table)
		{
			return table != null && table.IsSourceTable() && !table.HasJoin();
		}

		/// <summary>A column whose value needs no row: a literal, or arithmetic and non-aggregate functions over literals.</summary>
		public static bool IsConstantColumn(SqlColumn column)
		{
			if (column is SqlConstantColumn)
			{
				return true;
			}
			if (column is SqlFormulaColumn)
			{
				return IsConstant(column);
			}
			return column != null && column.GetExpr() != column && IsConstant(column.GetExpr());
		}

		private static bool IsConstant(SqlExpression expr)
		{
			if (expr is SqlValueExpression)
			{
				return expr.Evaluate().GetValueType() != SqlValueType.PARAMETER;
			}
			if (expr is SqlConstantColumn)
			{
				return true;
			}
			if (expr is SqlOperationExpression)
			{
				return IsConstant(((SqlOperationExpression)expr).GetLeft()) && IsConstant(((SqlOperationExpression)expr).GetRight());
			}
			if (expr is SqlFormulaColumn)
			{
				SqlFormulaColumn formula = (SqlFormulaColumn)expr;
				if (IsKnownAggragation(formula.GetColumnName()))
				{
					return false;
				}
				SqlCollection<SqlExpression> parameters = formula.GetParameters();
				for (int i = 0; parameters != null && i < parameters.Size(); i++)
				{
					if (!IsConstant(parameters.Get(i)))
					{
						return false;
					}
				}
				return true;
			}
			if (expr is SqlColumn && ((SqlColumn)expr).GetExpr() != expr)
			{
				return IsConstant(((SqlColumn)expr).GetExpr());
			}
			return false;
		}

		/// <summary>The named tables a statement reads or writes, in order, each once, from joins, nested joins and subquery tables too.</summary>
		public static SqlCollection<SqlTable> GetSourceTables(SqlStatement statement)
		{
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			CollectTables(statement, tables);
			return tables;
		}

		private static void CollectTables(SqlStatement statement, SqlCollection<SqlTable> tables)
		{
			if (statement == null)
			{
				return;
			}
			if (statement is SqlSelectUnionStatement)
			{
				CollectTables(((SqlSelectUnionStatement)statement).GetLeft(), tables);
				CollectTables(((SqlSelectUnionStatement)statement).GetRight(), tables);
				return;
			}
			SqlSelectStatement select = statement as SqlSelectStatement;
			if (select != null && select.GetTables() != null)
			{
				foreach (SqlTable table in select.GetTables())
				{
					CollectTable(table, tables);
				}
			}
			else
			{
				CollectTable(statement.GetTable(), tables);
			}
		}

		private static void CollectTable(SqlTable table, SqlCollection<SqlTable> tables)
		{
			for (; table != null; table = table.HasJoin() ? table.GetJoin().GetTable() : null)
			{
				if (table.IsNestedQueryTable())
				{
					CollectTables(table.GetQuery(), tables);
				}
				else if (table.IsNestedJoinTable())
				{
					CollectTable(table.GetNestedJoin(), tables);
				}
				else if (table.IsSourceTable() && !IsNoTable(table.GetName()) && !tables.Exists(t => string.Equals(t.GetFullName(), table.GetFullName(), StringComparison.OrdinalIgnoreCase)))
				{
					tables.Add(table);
				}
			}
		}

		/// <summary>
		/// Checks what can be checked without the source: a query needs columns, and with GROUP BY
		/// every plain column must be grouped or aggregated. A failed check throws.
		/// </summary>
		public static void CheckQuerySemantic(SqlQueryStatement query)
		{
			SqlCollection<SqlColumn> columns = query.GetColumns();
			if (!(query is SqlSelectUnionStatement) && (columns == null || columns.Size() == 0))
			{
				throw new EvaluationException("SqlUtilities", "The query has no columns.");
			}
			SqlCollection<SqlExpression> groupBy = query.GetGroupBy();
			if (groupBy == null || groupBy.Size() == 0)
			{
				return;
			}
			foreach (SqlColumn column in columns)
			{
				if (column.GetType() != typeof(SqlColumn) && !(column is SqlGeneralColumn))
				{
					continue;
				}
				bool grouped = groupBy.Exists(g => g is SqlColumn && string.Equals(((SqlColumn)g).GetColumnName(), column.GetColumnName(), StringComparison.OrdinalIgnoreCase));
				if (!grouped && !"*".Equals(column.GetColumnName()))
				{
					throw new EvaluationException("SqlUtilities", "Column '" + column.GetColumnName() + "' must appear in the GROUP BY clause or be used in an aggregate function.");
				}
			}
		}
	}
}
