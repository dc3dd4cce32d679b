using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Rebuilds parts of a statement tree. Tables and joins are not changed in place, so a changed
	/// join means new tables up to the head of the chain (J); an expression tree is rebuilt where an
	/// ExpressionRewriter replaces a node (K). The other members are the shared helpers of the
	/// normalizer steps.
	/// </summary>
	internal static class ConditionRewriter
	{
		/// <summary>
		/// The join chain starting at head with oldJoin (found by reference) replaced by newJoin;
		/// head itself when oldJoin is not in the chain.
		/// </summary>
		public static SqlTable J(SqlTable head, SqlJoin oldJoin, SqlJoin newJoin)
		{
			if (head == null || head.GetJoin() == null)
			{
				return head;
			}
			SqlJoin join = head.GetJoin();
			if (ReferenceEquals(join, oldJoin))
			{
				return new SqlTable.Builder(head).SetJoin(newJoin).Build();
			}
			SqlTable next = J(join.GetTable(), oldJoin, newJoin);
			if (ReferenceEquals(next, join.GetTable()))
			{
				return head;
			}
			return new SqlTable.Builder(head).SetJoin(WithTable(join, next)).Build();
		}

		/// <summary>
		/// The expression with every node the rewriter matches replaced by its RemapColumn result.
		/// Nodes above a replaced node are rebuilt; untouched subtrees keep their identity, so an
		/// unchanged expression comes back as the same object.
		/// </summary>
		public static SqlExpression K(SqlExpression e, SqlExpression parent, ExpressionRewriter rewriter)
		{
			if (e == null)
			{
				return null;
			}
			if (rewriter.MatchesSourceTable(e, parent))
			{
				return rewriter.RemapColumn(e, parent);
			}
			Type type = e.GetType();
			if (type == typeof(SqlCriteria) || type == typeof(SqlConditionInSelect))
			{
				SqlCriteria c = (SqlCriteria)e;
				SqlExpression l = K(c.GetLeft(), e, rewriter);
				SqlExpression r = K(c.GetRight(), e, rewriter);
				if (ReferenceEquals(l, c.GetLeft()) && ReferenceEquals(r, c.GetRight()))
				{
					return e;
				}
				return r is SqlSubQueryExpression && type == typeof(SqlConditionInSelect)
					? new SqlConditionInSelect(l, c.GetOperator(), (SqlSubQueryExpression)r)
					: new SqlCriteria(l, c.GetOperator(), r);
			}
			if (type == typeof(SqlCondition))
			{
				SqlCondition c = (SqlCondition)e;
				SqlExpression l = K(c.GetLeft(), e, rewriter);
				SqlExpression r = K(c.GetRight(), e, rewriter);
				return ReferenceEquals(l, c.GetLeft()) && ReferenceEquals(r, c.GetRight()) ? e : new SqlCondition(l, c.GetLogicOp(), r);
			}
			if (type == typeof(SqlConditionNot))
			{
				SqlExpression inner = K(((SqlConditionNot)e).GetCondition(), e, rewriter);
				return ReferenceEquals(inner, ((SqlConditionNot)e).GetCondition()) ? e : new SqlConditionNot(inner);
			}
			if (type == typeof(SqlOperationExpression))
			{
				SqlOperationExpression o = (SqlOperationExpression)e;
				SqlExpression l = K(o.GetLeft(), e, rewriter);
				SqlExpression r = K(o.GetRight(), e, rewriter);
				return ReferenceEquals(l, o.GetLeft()) && ReferenceEquals(r, o.GetRight()) ? e : new SqlOperationExpression(o.GetOperator(), l, r);
			}
			if (type == typeof(SqlExpressionList))
			{
				SqlExpression[] items = ((SqlExpressionList)e).GetExprList();
				SqlExpression[] copy = new SqlExpression[items.Length];
				bool changed = false;
				for (int i = 0; i < items.Length; i++)
				{
					copy[i] = K(items[i], e, rewriter);
					changed |= !ReferenceEquals(copy[i], items[i]);
				}
				return changed ? new SqlExpressionList(copy) : e;
			}
			if (type == typeof(SqlFormulaColumn))
			{
				SqlFormulaColumn f = (SqlFormulaColumn)e;
				SqlCollection<SqlExpression> parameters = KAll(f.GetParameters(), e, rewriter);
				return ReferenceEquals(parameters, f.GetParameters()) ? e
					: new SqlFormulaColumn(f.GetColumnName(), f.GetAlias(), parameters, f.HasAlias(), f.GetOverClause());
			}
			if (type == typeof(SqlOperationColumn))
			{
				SqlOperationColumn c = (SqlOperationColumn)e;
				SqlExpression inner = K(c.GetExpr(), e, rewriter);
				return ReferenceEquals(inner, c.GetExpr()) ? e : new SqlOperationColumn(c.GetColumnName(), inner, c.HasAlias());
			}
			return e;
		}

		/// <summary>The list with K applied to each item; the same list when nothing changed.</summary>
		public static SqlCollection<SqlExpression> KAll(SqlCollection<SqlExpression> list, SqlExpression parent, ExpressionRewriter rewriter)
		{
			if (list == null)
			{
				return null;
			}
			SqlCollection<SqlExpression> copy = new SqlCollection<SqlExpression>();
			bool changed = false;
			for (int i = 0; i < list.Size(); i++)
			{
				SqlExpression item = K(list.Get(i), parent, rewriter);
				changed |= !ReferenceEquals(item, list.Get(i));
				copy.Add(item);
			}
			return changed ? copy : list;
		}

		/// <summary>
		/// Applies K to the select list, WHERE, HAVING, GROUP BY and ORDER BY of the statement and
		/// stores the parts that changed. A select-list item that stops being a column becomes an
		/// operation column under the old alias. True when anything changed.
		/// </summary>
		public static bool RewriteStatement(SqlStatement statement, ExpressionRewriter rewriter)
		{
			bool changed = false;
			SqlCollection<SqlColumn> columns = statement.GetColumns();
			if (columns != null)
			{
				for (int i = 0; i < columns.Size(); i++)
				{
					SqlColumn column = columns.Get(i);
					SqlExpression e = K(column, null, rewriter);
					if (!ReferenceEquals(e, column))
					{
						columns.Set(i, e as SqlColumn ?? new SqlOperationColumn(column.GetAlias(), e, column.HasAlias()));
						changed = true;
					}
				}
			}
			SqlExpression criteria = K(statement.GetCriteria(), null, rewriter);
			if (!ReferenceEquals(criteria, statement.GetCriteria()))
			{
				statement.SetCriteria(AsCondition(criteria));
				changed = true;
			}
			SqlQueryStatement query = statement as SqlQueryStatement;
			if (query != null)
			{
				SqlCollection<SqlExpression> groupBy = KAll(query.GetGroupBy(), null, rewriter);
				if (!ReferenceEquals(groupBy, query.GetGroupBy()))
				{
					query.SetGroupBy(groupBy);
					changed = true;
				}
				SqlCollection<SqlExpression> orderBy = KAll(query.GetOrderBy(), null, rewriter);
				if (!ReferenceEquals(orderBy, query.GetOrderBy()))
				{
					query.SetOrderBy(orderBy);
					changed = true;
				}
			}
			SqlSelectStatement select = statement as SqlSelectStatement;
			if (select != null)
			{
				SqlExpression having = K(select.GetHavingClause(), null, rewriter);
				if (!ReferenceEquals(having, select.GetHavingClause()))
				{
					select.SetHavingClause(AsCondition(having));
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>A condition node for the expression: TRUE literals and other values become "expr = TRUE".</summary>
		public static SqlConditionNode AsCondition(SqlExpression e)
		{
			if (e == null || e is SqlConditionNode)
			{
				return (SqlConditionNode)e;
			}
			return new SqlCriteria(e, ComparisonType.EQUAL, SqlValueExpression.GetTrueValueInstance());
		}

		/// <summary>The same join leading to another table.</summary>
		public static SqlJoin WithTable(SqlJoin join, SqlTable table)
		{
			return new SqlJoin(join.GetJoinType(), table, join.GetCondition(), join.IsEach(), join.HasOuter());
		}

		/// <summary>The join chain with join added after its last table.</summary>
		public static SqlTable AppendJoin(SqlTable head, SqlJoin join)
		{
			if (head.GetJoin() == null)
			{
				return new SqlTable.Builder(head).SetJoin(join).Build();
			}
			return new SqlTable.Builder(head).SetJoin(WithTable(head.GetJoin(), AppendJoin(head.GetJoin().GetTable(), join))).Build();
		}

		/// <summary>
		/// The queries directly nested in the statement: subquery tables (also inside parenthesised
		/// joins) and subqueries of the select list, WHERE and HAVING.
		/// </summary>
		public static List<SqlQueryStatement> NestedQueries(SqlStatement statement)
		{
			List<SqlQueryStatement> queries = new List<SqlQueryStatement>();
			List<SqlTable> heads = new List<SqlTable>();
			SqlSelectStatement select = statement as SqlSelectStatement;
			if (select != null && select.GetTables() != null)
			{
				heads.AddRange(select.GetTables());
			}
			else if (statement.GetTable() != null)
			{
				heads.Add(statement.GetTable());
			}
			for (int i = 0; i < heads.Count; i++)
			{
				foreach (SqlTable t in ChainTables(heads[i]))
				{
					if (t.IsNestedQueryTable())
					{
						queries.Add(t.GetQuery());
					}
					if (t.IsNestedJoinTable())
					{
						heads.Add(t.GetNestedJoin());
					}
				}
			}
			SubQueryCollector collector = new SubQueryCollector(queries);
			if (statement.GetColumns() != null)
			{
				foreach (SqlColumn column in statement.GetColumns())
				{
					K(column, null, collector);
				}
			}
			K(statement.GetCriteria(), null, collector);
			if (select != null)
			{
				K(select.GetHavingClause(), null, collector);
			}
			return queries;
		}

		/// <summary>
		/// Gathers, in a chain of the logical operator, the comparisons "column single literal" on
		/// the same column into one "column list (literals)" comparison, when a column has two or
		/// more of them; the other operands go through K with again. Used for OR-ed equalities
		/// (IN) and AND-ed inequalities (NOT IN).
		/// </summary>
		public static SqlExpression GroupComparisons(SqlExpression chain, SqlLogicalOperator op, ComparisonType single, ComparisonType list, ExpressionRewriter again)
		{
			List<SqlExpression> parts = Split(chain, op);
			List<SqlExpression> result = new List<SqlExpression>();
			List<List<SqlExpression>> groups = new List<List<SqlExpression>>();
			foreach (SqlExpression part in parts)
			{
				if (!IsColumnLiteral(part, single))
				{
					result.Add(K(part, null, again));
					continue;
				}
				List<SqlExpression> group = groups.Find(g => Same(((SqlCriteria)g[0]).GetLeft(), ((SqlCriteria)part).GetLeft()));
				if (group == null)
				{
					group = new List<SqlExpression>();
					groups.Add(group);
					result.Add(part);
				}
				group.Add(part);
			}
			foreach (List<SqlExpression> group in groups)
			{
				if (group.Count < 2)
				{
					continue;
				}
				SqlExpression[] values = group.ConvertAll(g => ((SqlCriteria)g).GetRight()).ToArray();
				result[result.IndexOf(group[0])] = new SqlCriteria(((SqlCriteria)group[0]).GetLeft(), list, new SqlExpressionList(values));
			}
			return Combine(result, op);
		}

		/// <summary>True when a chain of the operator holds two comparisons that GroupComparisons would gather.</summary>
		public static bool HasComparisonGroup(SqlExpression chain, SqlLogicalOperator op, ComparisonType single)
		{
			SqlCondition c = chain as SqlCondition;
			if (c == null || c.GetType() != typeof(SqlCondition) || c.GetLogicOp() != op)
			{
				return false;
			}
			List<SqlExpression> parts = Split(chain, op).FindAll(p => IsColumnLiteral(p, single));
			for (int i = 0; i < parts.Count; i++)
			{
				for (int j = i + 1; j < parts.Count; j++)
				{
					if (Same(((SqlCriteria)parts[i]).GetLeft(), ((SqlCriteria)parts[j]).GetLeft()))
					{
						return true;
					}
				}
			}
			return false;
		}

		private static bool IsColumnLiteral(SqlExpression e, ComparisonType op)
		{
			SqlCriteria c = e as SqlCriteria;
			return c != null && c.GetType() == typeof(SqlCriteria) && c.GetOperator() == op && c.GetLeft() is SqlGeneralColumn
				&& c.GetRight() is SqlValueExpression && c.GetRight().Evaluate().GetValueType() != SqlValueType.NULL;
		}

		/// <summary>Runs the action on every statement in the tree: nested queries first, then the statement.</summary>
		public static void ForEachStatement(SqlStatement statement, Action<SqlStatement> action)
		{
			if (statement == null)
			{
				return;
			}
			SqlSelectUnionStatement union = statement as SqlSelectUnionStatement;
			if (union != null)
			{
				ForEachStatement(union.GetLeft(), action);
				ForEachStatement(union.GetRight(), action);
			}
			else
			{
				foreach (SqlQueryStatement query in NestedQueries(statement))
				{
					ForEachStatement(query, action);
				}
			}
			action(statement);
		}

		/// <summary>True for a TRUE literal.</summary>
		public static bool IsTrue(SqlExpression e)
		{
			return e is SqlValueExpression && e.Evaluate().GetValueType() == SqlValueType.BOOLEAN && e.Evaluate().GetValueAsBool();
		}

		/// <summary>The tables of a join chain, head first.</summary>
		public static List<SqlTable> ChainTables(SqlTable head)
		{
			List<SqlTable> tables = new List<SqlTable>();
			for (SqlTable t = head; t != null; t = t.GetJoin() == null ? null : t.GetJoin().GetTable())
			{
				tables.Add(t);
			}
			return tables;
		}

		/// <summary>The operands of a chain of the given logical operator, left to right.</summary>
		public static List<SqlExpression> Split(SqlExpression e, SqlLogicalOperator op)
		{
			List<SqlExpression> parts = new List<SqlExpression>();
			SplitInto(e, op, parts);
			return parts;
		}

		private static void SplitInto(SqlExpression e, SqlLogicalOperator op, List<SqlExpression> parts)
		{
			if (e == null)
			{
				return;
			}
			SqlCondition c = e as SqlCondition;
			if (c != null && c.GetLogicOp() == op)
			{
				SplitInto(c.GetLeft(), op, parts);
				SplitInto(c.GetRight(), op, parts);
				return;
			}
			parts.Add(e);
		}

		/// <summary>The operands joined left to right by the operator; null for none.</summary>
		public static SqlConditionNode Combine(IList<SqlExpression> parts, SqlLogicalOperator op)
		{
			SqlExpression result = null;
			foreach (SqlExpression part in parts)
			{
				result = result == null ? part : new SqlCondition(result, op, part);
			}
			return AsCondition(result);
		}

		/// <summary>The plain column references in the expression, subqueries left out.</summary>
		public static List<SqlGeneralColumn> ColumnsOf(SqlExpression e)
		{
			List<SqlGeneralColumn> columns = new List<SqlGeneralColumn>();
			K(e, null, new ColumnCollector(columns));
			return columns;
		}

		/// <summary>True when the column names a table of the list: by its table's name or alias.</summary>
		public static bool RefersTo(SqlGeneralColumn column, SqlTable table)
		{
			SqlTable t = column.GetTable();
			return t != null && table != null && (StringUtil.SD(t.GetName(), table.GetAlias()) || StringUtil.SD(t.GetAlias(), table.GetAlias()));
		}

		/// <summary>Structural equality of two expression trees (names and aliases ignore case).</summary>
		public static bool Same(SqlExpression a, SqlExpression b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			if (a == null || b == null || a.GetType() != b.GetType())
			{
				return false;
			}
			if (a is SqlValueExpression)
			{
				SqlValue x = a.Evaluate();
				SqlValue y = b.Evaluate();
				return x.GetValueType() == y.GetValueType() && x.GetValueAsString() == y.GetValueAsString();
			}
			if (a is SqlGeneralColumn)
			{
				SqlGeneralColumn x = (SqlGeneralColumn)a;
				SqlGeneralColumn y = (SqlGeneralColumn)b;
				return StringUtil.SD(x.GetColumnName(), y.GetColumnName())
					&& StringUtil.SD(x.GetTable() == null ? null : x.GetTable().GetAlias(), y.GetTable() == null ? null : y.GetTable().GetAlias())
					&& Same(x.GetValueExpr(), y.GetValueExpr());
			}
			if (a is SqlCriteria)
			{
				SqlCriteria x = (SqlCriteria)a;
				SqlCriteria y = (SqlCriteria)b;
				return x.GetOperator() == y.GetOperator() && Same(x.GetLeft(), y.GetLeft()) && Same(x.GetRight(), y.GetRight());
			}
			if (a is SqlCondition)
			{
				SqlCondition x = (SqlCondition)a;
				SqlCondition y = (SqlCondition)b;
				return x.GetLogicOp() == y.GetLogicOp() && Same(x.GetLeft(), y.GetLeft()) && Same(x.GetRight(), y.GetRight());
			}
			if (a is SqlConditionNot)
			{
				return Same(((SqlConditionNot)a).GetCondition(), ((SqlConditionNot)b).GetCondition());
			}
			if (a is SqlOperationExpression)
			{
				SqlOperationExpression x = (SqlOperationExpression)a;
				SqlOperationExpression y = (SqlOperationExpression)b;
				return x.GetOperator() == y.GetOperator() && Same(x.GetLeft(), y.GetLeft()) && Same(x.GetRight(), y.GetRight());
			}
			if (a is SqlFormulaColumn)
			{
				SqlFormulaColumn x = (SqlFormulaColumn)a;
				SqlFormulaColumn y = (SqlFormulaColumn)b;
				return StringUtil.SD(x.GetColumnName(), y.GetColumnName()) && SameList(x.GetParameters(), y.GetParameters());
			}
			if (a is SqlExpressionList)
			{
				SqlExpression[] x = ((SqlExpressionList)a).GetExprList();
				SqlExpression[] y = ((SqlExpressionList)b).GetExprList();
				return SameList(new SqlCollection<SqlExpression>(x), new SqlCollection<SqlExpression>(y));
			}
			return false;
		}

		private static bool SameList(SqlCollection<SqlExpression> x, SqlCollection<SqlExpression> y)
		{
			if (x == null || y == null)
			{
				return x == y;
			}
			if (x.Size() != y.Size())
			{
				return false;
			}
			for (int i = 0; i < x.Size(); i++)
			{
				if (!Same(x.Get(i), y.Get(i)))
				{
					return false;
				}
			}
			return true;
		}

		private sealed class SubQueryCollector : ExpressionRewriter
		{
			private readonly List<SqlQueryStatement> queries;

			public SubQueryCollector(List<SqlQueryStatement> queries)
			{
				this.queries = queries;
			}

			public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
			{
				return expression is SqlSubQueryExpression || expression is SqlConditionExists || expression is SqlSubQueryColumn;
			}

			public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
			{
				if (expression is SqlSubQueryColumn)
				{
					K(((SqlSubQueryColumn)expression).GetExpr(), expression, this);
					return expression;
				}
				this.queries.Add(expression is SqlConditionExists ? ((SqlConditionExists)expression).GetSubQuery() : ((SqlSubQueryExpression)expression).GetQuery());
				return expression;
			}
		}

		private sealed class ColumnCollector : ExpressionRewriter
		{
			private readonly List<SqlGeneralColumn> columns;

			public ColumnCollector(List<SqlGeneralColumn> columns)
			{
				this.columns = columns;
			}

			public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
			{
				return expression is SqlGeneralColumn;
			}

			public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
			{
				this.columns.Add((SqlGeneralColumn)expression);
				return expression;
			}
		}
	}
}
