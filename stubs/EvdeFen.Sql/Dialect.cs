// Stand-in for outside engine code (EvdeFen.Sql): writes SQL text for a statement in one source's
// flavour. This stand-in writes the DDL-like statements whose parts it can see (DROP TABLE,
// REPLICATE, ALTER TABLE, INSERT ... VALUES of plain values); writing any other statement is the
// SQL engine's work and throws NotSupportedException.
using System.Text;
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal class Dialect
	{
		private static readonly RebuildOptions PlainOptions = new RebuildOptions("{0}", "@", true, false, true, false, false, false);

		public virtual RebuildOptions GetRebuildOptions()
		{
			return PlainOptions;
		}

		public virtual string Build(SqlStatement statement)
		{
			return Build(statement, GetRebuildOptions());
		}

		internal string Build(SqlStatement statement, RebuildOptions options)
		{
			if (statement is SqlDropStatement)
			{
				return "DROP TABLE " + BuildTable(statement.GetTable(), options);
			}
			if (statement is SqlReplicateStatement)
			{
				return "REPLICATE " + BuildTable(statement.GetTable(), options);
			}
			if (statement is SqlAlterTableStatement)
			{
				return "ALTER TABLE " + BuildTable(statement.GetTable(), options) + BuildAlterAction(((SqlAlterTableStatement)statement).GetAlterTableAction());
			}
			if (statement is SqlXsertStatement && ((SqlXsertStatement)statement).GetSelect() == null && statement.GetColumns() != null)
			{
				StringBuilder names = new StringBuilder();
				StringBuilder values = new StringBuilder();
				foreach (SqlColumn column in statement.GetColumns())
				{
					if (names.Length > 0)
					{
						names.Append(", ");
						values.Append(", ");
					}
					names.Append(options.QuoteIdentifier(column.GetColumnName()));
					values.Append(BuildExpr(column.GetValueExpr(), options));
				}
				return "INSERT INTO " + BuildTable(statement.GetTable(), options) + " (" + names + ") VALUES (" + values + ")";
			}
			throw new System.NotSupportedException("Dialect.Build: writing " + (statement == null ? "a statement that was not parsed" : statement.GetType().Name) + " as SQL needs the SQL engine.");
		}

		/// <summary>The clause after ALTER TABLE name for one action.</summary>
		public virtual string BuildAlterAction(AlterAction action)
		{
			RebuildOptions options = GetRebuildOptions();
			if (action is ReNameTableAction)
			{
				return " RENAME TO " + BuildTable(((ReNameTableAction)action).GetNameToTable(), options);
			}
			if (action is ReNameColumnAction)
			{
				ReNameColumnAction rename = (ReNameColumnAction)action;
				return " RENAME COLUMN " + options.QuoteIdentifier(rename.GetSrcColumn().GetColumnName()) + " TO " + options.QuoteIdentifier(rename.GetNameToColumn().GetColumnName());
			}
			AlterTableAction tableAction = action as AlterTableAction;
			if (tableAction == null || tableAction.GetColumnDefinitions() == null)
			{
				throw new System.NotSupportedException("Dialect.BuildAlterAction: this action needs the SQL engine.");
			}
			StringBuilder sb = new StringBuilder();
			foreach (SqlColumnDefinition column in tableAction.GetColumnDefinitions())
			{
				sb.Append(sb.Length > 0 ? "," : "");
				switch (tableAction.GetAlterOption())
				{
					case SqlAlterOptions.ADD_COLUMN: sb.Append(" ADD ").Append(BuildColumnDefinition(column)); break;
					case SqlAlterOptions.ALTER_COLUMN: sb.Append(" ALTER COLUMN ").Append(BuildColumnDefinition(column)); break;
					case SqlAlterOptions.DROP_COLUMN: sb.Append(" DROP COLUMN ").Append(options.QuoteIdentifier(column.ColumnName)); break;
					default: throw new System.NotSupportedException("Dialect.BuildAlterAction: " + tableAction.GetAlterOption() + " needs the SQL engine.");
				}
			}
			return sb.ToString();
		}

		/// <summary>name type[(size[, scale])] [DEFAULT value] [NOT NULL].</summary>
		public virtual string BuildColumnDefinition(SqlColumnDefinition column)
		{
			StringBuilder sb = new StringBuilder(GetRebuildOptions().QuoteIdentifier(column.ColumnName));
			if (!string.IsNullOrEmpty(column.DataType))
			{
				sb.Append(' ').Append(column.DataType);
				if (!string.IsNullOrEmpty(column.ColumnSize))
				{
					sb.Append('(').Append(column.ColumnSize);
					if (!string.IsNullOrEmpty(column.Scale))
					{
						sb.Append(", ").Append(column.Scale);
					}
					sb.Append(')');
				}
			}
			if (!string.IsNullOrEmpty(column.DefaultValue))
			{
				sb.Append(" DEFAULT ").Append(column.DefaultValue);
			}
			if (!column.IsNullable && !column.IsKey)
			{
				sb.Append(" NOT NULL");
			}
			return sb.ToString();
		}

		/// <summary>PRIMARY KEY(...) over the key columns, or null when there are none.</summary>
		public virtual string BuildTableConstraint(SqlCollection<SqlColumnDefinition> columns)
		{
			StringBuilder keys = new StringBuilder();
			foreach (SqlColumnDefinition column in columns)
			{
				if (column.IsKey)
				{
					keys.Append(keys.Length > 0 ? ", " : "").Append(GetRebuildOptions().QuoteIdentifier(column.ColumnName));
				}
			}
			return keys.Length == 0 ? null : "PRIMARY KEY(" + keys + ")";
		}

		/// <summary>catalog.schema.name with each present part quoted.</summary>
		internal static string BuildTable(SqlTable table, RebuildOptions options)
		{
			StringBuilder sb = new StringBuilder();
			if (table.GetCatalog() != null)
			{
				sb.Append(options.QuoteIdentifier(table.GetCatalog())).Append('.');
			}
			if (table.GetSchema() != null)
			{
				sb.Append(options.QuoteIdentifier(table.GetSchema())).Append('.');
			}
			return sb.Append(options.QuoteIdentifier(table.GetName())).ToString();
		}

		/// <summary>
		/// Columns, literals, parameters, arithmetic, function calls, AND/OR/NOT conditions,
		/// comparisons and value lists; other nodes (subqueries among them) need the SQL engine.
		/// </summary>
		internal static string BuildExpr(SqlExpression expr, RebuildOptions options)
		{
			if (expr == null)
			{
				return "NULL";
			}
			if (expr is SqlValueExpression)
			{
				SqlValue value = expr.Evaluate();
				switch (value.GetValueType())
				{
					case SqlValueType.NULL: return "NULL";
					case SqlValueType.STRING: return "'" + value.GetValueAsString().Replace("'", "''") + "'";
					default: return value.GetValueAsString();
				}
			}
			if (expr is SqlFormulaColumn)
			{
				SqlFormulaColumn formula = (SqlFormulaColumn)expr;
				StringBuilder sb = new StringBuilder(formula.GetColumnName()).Append('(');
				SqlCollection<SqlExpression> parameters = formula.GetParameters();
				for (int i = 0; parameters != null && i < parameters.Size(); i++)
				{
					sb.Append(i > 0 ? ", " : "").Append(BuildExpr(parameters.Get(i), options));
				}
				return sb.Append(')').ToString();
			}
			if (expr is SqlOperationExpression)
			{
				SqlOperationExpression operation = (SqlOperationExpression)expr;
				return "(" + BuildExpr(operation.GetLeft(), options) + " " + OperatorText(operation.GetOperator()) + " " + BuildExpr(operation.GetRight(), options) + ")";
			}
			if (expr is SqlCondition)
			{
				SqlCondition condition = (SqlCondition)expr;
				return "(" + BuildExpr(condition.GetLeft(), options) + " " + condition.GetLogicOp() + " " + BuildExpr(condition.GetRight(), options) + ")";
			}
			if (expr is SqlCriteria)
			{
				SqlCriteria criteria = (SqlCriteria)expr;
				return BuildExpr(criteria.GetLeft(), options) + " " + criteria.GetOperatorAsString() + " " + BuildExpr(criteria.GetRight(), options);
			}
			if (expr is SqlConditionNot)
			{
				return "NOT (" + BuildExpr(((SqlConditionNot)expr).GetCondition(), options) + ")";
			}
			if (expr is SqlExpressionList)
			{
				StringBuilder list = new StringBuilder("(");
				SqlExpression[] items = ((SqlExpressionList)expr).GetExprList();
				for (int i = 0; items != null && i < items.Length; i++)
				{
					list.Append(i > 0 ? ", " : "").Append(BuildExpr(items[i], options));
				}
				return list.Append(')').ToString();
			}
			if (expr is SqlColumn && !(expr is SqlWildcardColumn) && ((SqlColumn)expr).GetColumnName() != null && ((SqlColumn)expr).GetExpr() == expr)
			{
				SqlColumn column = (SqlColumn)expr;
				string name = "*".Equals(column.GetColumnName()) ? "*" : options.QuoteIdentifier(column.GetColumnName());
				return column.GetTable() == null ? name : options.QuoteIdentifier(column.GetTable().GetAlias()) + "." + name;
			}
			if (expr is SqlColumn && ((SqlColumn)expr).GetExpr() != expr)
			{
				return BuildExpr(((SqlColumn)expr).GetExpr(), options);
			}
			throw new System.NotSupportedException("SqlBuilder.BuildExpr: writing " + expr.GetType().Name + " as SQL needs the SQL engine.");
		}

		private static string OperatorText(SqlOperationType op)
		{
			switch (op)
			{
				case SqlOperationType.PLUS: return "+";
				case SqlOperationType.MINUS: return "-";
				case SqlOperationType.MULTIPLY: return "*";
				case SqlOperationType.DIVIDE: return "/";
				case SqlOperationType.MODULO: return "%";
				default: return "||";
			}
		}
	}
}
