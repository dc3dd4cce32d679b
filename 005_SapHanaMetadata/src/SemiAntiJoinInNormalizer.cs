/*
 * The reverse of the EXISTS step. MatchesSourceTable accepts an EXISTS whose select has tables, no
 * limit, no HAVING or grouping, and exactly one WHERE equality linking an inner column to an outer
 * one. RemapColumn removes that equality, makes the inner column the only select column, and
 * builds the IN condition from the outer column. Both methods call FindLink, so they agree on
 * which term is the link. Exceptions in Transform are collected in K.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a semi-join given as "EXISTS (SELECT ... FROM t WHERE t.y = x AND rest)", where that
	/// one equality ties a column of the subquery's tables to an outer column, as
	/// "x IN (SELECT t.y FROM t WHERE rest)", in every query of the statement.
	/// </summary>
	sealed class SemiAntiJoinInNormalizer : NormalizationStepBase, ExpressionRewriter
	{
		public SemiAntiJoinInNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.SemiAntiJoinIN, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s => ConditionRewriter.RewriteStatement(s, this));
			}
			catch (Exception e)
			{
				this.K.Add(e);
			}
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return NormalizationStepBase.u(statement) || NormalizationStepBase.v(statement);
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			SqlSelectStatement query = expression is SqlConditionExists ? ((SqlConditionExists)expression).GetSubQuery() as SqlSelectStatement : null;
			// The rewrite replaces the select list with the link column, which could make a
			// grouped or HAVING query invalid, so such queries are left as they are.
			if (query == null || query.GetTables() == null || query.GetLimitExpr() != null || query.GetHavingClause() != null
				|| (query.GetGroupBy() != null && query.GetGroupBy().Size() > 0))
			{
				return false;
			}
			SqlGeneralColumn inner, outer;
			return this.FindLink(query, out inner, out outer) >= 0;
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			// The subquery is cloned before editing, so the original EXISTS is left unchanged.
			// FindLink runs again on the clone so that the index matches the clone's WHERE terms.
			SqlSelectStatement query = (SqlSelectStatement)((SqlConditionExists)expression).GetSubQuery().Clone();
			SqlGeneralColumn inner, outer;
			int link = this.FindLink(query, out inner, out outer);
			List<SqlExpression> where = ConditionRewriter.Split(query.GetCriteria(), SqlLogicalOperator.And);
			where.RemoveAt(link);
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			// For example, EXISTS (SELECT * FROM t WHERE t.y = o.x AND t.z > 0) becomes o.x IN
			// (SELECT t.y FROM t WHERE t.z > 0).
			columns.Add(new SqlGeneralColumn(inner.GetTable(), inner.GetColumnName()));
			query.SetColumns(columns);
			query.SetCriteria(ConditionRewriter.Combine(where, SqlLogicalOperator.And));
			return new SqlConditionInSelect(new SqlGeneralColumn(outer.GetTable(), outer.GetColumnName()), ComparisonType.IN, new SqlSubQueryExpression(query));
		}

		/// <summary>The index of the only WHERE equality linking an inner to an outer column, or -1.</summary>
		private int FindLink(SqlSelectStatement query, out SqlGeneralColumn inner, out SqlGeneralColumn outer)
		{
			inner = null;
			outer = null;
			// Tables chained to each head are collected too, so a column of any joined table
			// counts as inner.
			List<SqlTable> tables = new List<SqlTable>();
			foreach (SqlTable head in query.GetTables())
			{
				tables.AddRange(ConditionRewriter.ChainTables(head));
			}
			List<SqlExpression> where = ConditionRewriter.Split(query.GetCriteria(), SqlLogicalOperator.And);
			int found = -1;
			for (int i = 0; i < where.Count; i++)
			{
				SqlCriteria c = where[i] as SqlCriteria;
				SqlGeneralColumn a = c == null ? null : c.GetLeft() as SqlGeneralColumn;
				SqlGeneralColumn b = c == null ? null : c.GetRight() as SqlGeneralColumn;
				// Only plain equalities between two table-qualified columns are candidates,
				// because an unqualified column cannot be placed as inner or outer.
				if (c == null || c.GetType() != typeof(SqlCriteria) || c.GetOperator() != ComparisonType.EQUAL || a == null || b == null
					|| a.GetTable() == null || b.GetTable() == null)
				{
					continue;
				}
				bool aInner = tables.Exists(t => ConditionRewriter.RefersTo(a, t));
				bool bInner = tables.Exists(t => ConditionRewriter.RefersTo(b, t));
				// When both columns are inner, or both outer, the term is an ordinary filter, not
				// a link.
				if (aInner == bInner)
				{
					continue;
				}
				if (found >= 0)
				{
					// A second link makes the choice ambiguous, so -1 refuses the rewrite.
					return -1;
				}
				found = i;
				inner = aInner ? a : b;
				outer = aInner ? b : a;
			}
			return found;
		}
	}
}
