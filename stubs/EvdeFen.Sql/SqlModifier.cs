// Stand-in for outside engine code (EvdeFen.Sql): walks a statement tree, handing each table,
// join, column and expression to the Visit methods a subclass overrides. What a Visit returns
// replaces the visited node; Modify tells whether anything was replaced. Nested queries (subquery
// tables, subquery expressions and columns, EXISTS) are walked as statements of their own.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal class SqlModifier
	{
		private bool changed;

		public bool Modify(SqlParser parser)
		{
			SqlStatement statement = parser == null ? null : parser.GetStatement();
			return statement != null && Modify(statement);
		}

		protected virtual bool Modify(SqlStatement statement)
		{
			bool outer = this.changed;
			this.changed = false;
			SqlSelectStatement select = statement as SqlSelectStatement;
			if (select != null && select.GetTables() != null)
			{
				SqlCollection<SqlTable> tables = select.GetTables();
				for (int i = 0; i < tables.Size(); i++)
				{
					tables.Set(i, Replace(tables.Get(i), Visit(tables.Get(i))));
				}
			}
			else if (statement.GetTable() != null)
			{
				SqlTable table = Visit(statement.GetTable());
				if (table != statement.GetTable())
				{
					this.changed = true;
					statement.SetTable(table);
				}
			}
			SqlUpdateStatement update = statement as SqlUpdateStatement;
			if (update != null && update.GetFromClause() != null)
			{
				SqlCollection<SqlTable> from = update.GetFromClause();
				for (int i = 0; i < from.Size(); i++)
				{
					from.Set(i, Replace(from.Get(i), Visit(from.Get(i))));
				}
			}
			SqlCollection<SqlColumn> columns = statement.GetColumns();
			for (int i = 0; columns != null && i < columns.Size(); i++)
			{
				columns.Set(i, Replace(columns.Get(i), Visit(columns.Get(i))));
			}
			if (statement.GetCriteria() != null)
			{
				SqlConditionNode criteria = Visit(statement.GetCriteria()) as SqlConditionNode;
				if (criteria != null && criteria != statement.GetCriteria())
				{
					this.changed = true;
					statement.SetCriteria(criteria);
				}
			}
			SqlQueryStatement query = statement as SqlQueryStatement;
			if (query != null)
			{
				VisitAll(query.GetGroupBy());
				VisitAll(query.GetOrderBy());
			}
			if (select != null && select.GetHavingClause() != null)
			{
				SqlConditionNode having = Visit(select.GetHavingClause()) as SqlConditionNode;
				if (having != null && having != select.GetHavingClause())
				{
					this.changed = true;
					select.SetHavingClause(having);
				}
			}
			if (statement is SqlSelectUnionStatement)
			{
				WalkQuery(((SqlSelectUnionStatement)statement).GetLeft());
				WalkQuery(((SqlSelectUnionStatement)statement).GetRight());
			}
			if (query == null)
			{
				WalkQuery(StatementQuery(statement));
			}
			bool result = this.changed;
			this.changed = outer || result;
			return result;
		}

		/// <summary>The table with its nested query, nested join and join walked.</summary>
		protected virtual SqlTable Visit(SqlTable table)
		{
			if (table == null)
			{
				return null;
			}
			if (table.IsNestedQueryTable())
			{
				WalkQuery(table.GetQuery());
			}
			SqlTable.Builder rebuilt = null;
			if (table.IsNestedJoinTable())
			{
				SqlTable nested = Visit(table.GetNestedJoin());
				if (nested != table.GetNestedJoin())
				{
					rebuilt = new SqlTable.Builder(table).SetNestedJoin(nested);
				}
			}
			if (table.HasJoin())
			{
				SqlJoin join = Visit(table.GetJoin());
				if (join != table.GetJoin())
				{
					rebuilt = (rebuilt ?? new SqlTable.Builder(table)).SetJoin(join);
				}
			}
			return rebuilt == null ? table : Replace(table, rebuilt.Build());
		}

		protected virtual SqlJoin Visit(SqlJoin join)
		{
			if (join == null)
			{
				return null;
			}
			SqlTable table = Visit(join.GetTable());
			SqlConditionNode condition = join.GetCondition() == null ? null : Visit(join.GetCondition()) as SqlConditionNode ?? join.GetCondition();
			if (table == join.GetTable() && condition == join.GetCondition())
			{
				return join;
			}
			return Replace(join, new SqlJoin(join.GetJoinType(), table, condition, join.IsEach(), join.HasOuter()));
		}

		/// <summary>The column with the parameters of a function call, a SET value, or the expression a column stands for walked.</summary>
		protected virtual SqlColumn Visit(SqlColumn column)
		{
			if (column is SqlFormulaColumn)
			{
				VisitAll(((SqlFormulaColumn)column).GetParameters());
			}
			else if (column is SqlSubQueryColumn)
			{
				Visit(((SqlSubQueryColumn)column).GetExpr());
			}
			else if (column != null && column.GetValueExpr() != null)
			{
				Visit(column.GetValueExpr());
			}
			else if (column != null && column.GetExpr() != column && column.GetExpr() != null)
			{
				Visit(column.GetExpr());
			}
			return column;
		}

		/// <summary>
		/// Columns go to Visit(SqlColumn); operations and conditions are rebuilt when a part was
		/// replaced; nested queries are walked.
		/// </summary>
		protected virtual SqlExpression Visit(SqlExpression expression)
		{
			if (expression is SqlColumn)
			{
				return Visit((SqlColumn)expression);
			}
			if (expression is SqlSubQueryExpression)
			{
				WalkQuery(((SqlSubQueryExpression)expression).GetQuery());
				return expression;
			}
			if (expression is SqlConditionExists)
			{
				WalkQuery(((SqlConditionExists)expression).GetSubQuery());
				return expression;
			}
			if (expression is SqlOperationExpression)
			{
				SqlOperationExpression operation = (SqlOperationExpression)expression;
				SqlExpression left = Visit(operation.GetLeft());
				SqlExpression right = Visit(operation.GetRight());
				return left == operation.GetLeft() && right == operation.GetRight() ? expression : Replace(expression, new SqlOperationExpression(operation.GetOperator(), left, right));
			}
			if (expression is SqlCondition)
			{
				SqlCondition condition = (SqlCondition)expression;
				SqlExpression left = Visit(condition.GetLeft());
				SqlExpression right = Visit(condition.GetRight());
				return left == condition.GetLeft() && right == condition.GetRight() ? expression : Replace(expression, new SqlCondition(left, condition.GetLogicOp(), right));
			}
			if (expression is SqlConditionNot)
			{
				SqlExpression inner = Visit(((SqlConditionNot)expression).GetCondition());
				return inner == ((SqlConditionNot)expression).GetCondition() ? expression : Replace(expression, new SqlConditionNot(inner));
			}
			if (expression is SqlCriteria)
			{
				SqlCriteria criteria = (SqlCriteria)expression;
				SqlExpression left = Visit(criteria.GetLeft());
				SqlExpression right = Visit(criteria.GetRight());
				bool same = left == criteria.GetLeft() && right == criteria.GetRight();
				return same || expression.GetType() != typeof(SqlCriteria) ? expression : Replace(expression, new SqlCriteria(left, criteria.GetOperator(), right));
			}
			if (expression is SqlExpressionList)
			{
				SqlExpression[] list = ((SqlExpressionList)expression).GetExprList();
				for (int i = 0; list != null && i < list.Length; i++)
				{
					list[i] = Replace(list[i], Visit(list[i]));
				}
			}
			return expression;
		}

		private void VisitAll(SqlCollection<SqlExpression> expressions)
		{
			for (int i = 0; expressions != null && i < expressions.Size(); i++)
			{
				expressions.Set(i, Replace(expressions.Get(i), Visit(expressions.Get(i))));
			}
		}

		private void WalkQuery(SqlQueryStatement query)
		{
			if (query != null && Modify(query))
			{
				this.changed = true;
			}
		}

		private static SqlQueryStatement StatementQuery(SqlStatement statement)
		{
			if (statement is SqlXsertStatement)
			{
				return ((SqlXsertStatement)statement).GetSelect();
			}
			if (statement is SqlUpdateStatement)
			{
				return ((SqlUpdateStatement)statement).GetSelect();
			}
			if (statement is SqlDeleteStatement)
			{
				return ((SqlDeleteStatement)statement).GetSelect();
			}
			return null;
		}

		private T Replace<T>(T old, T value) where T : class
		{
			if (!ReferenceEquals(old, value))
			{
				this.changed = true;
			}
			return value;
		}
	}
}
