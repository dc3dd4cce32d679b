/*
 * Acts as one link of a normalizer chain. Apply first checks that the outer select has exactly one
 * table, a lone star column, and no clause of its own. It then copies every clause of the nested
 * select into the outer statement in place, so the caller keeps the same statement object.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Removes a SELECT that only passes on a subquery: "SELECT * FROM (SELECT ...) x" with
	/// nothing else (no join, WHERE, grouping, ordering, limit or DISTINCT) becomes the inner
	/// SELECT itself.
	/// </summary>
	internal sealed class SelectSubQueryNormalizer : NormalizerChainLink
	{
		public SelectSubQueryNormalizer(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
		{
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			SqlSelectStatement outer = statement as SqlSelectStatement;
			// If any of these clauses is present on the outer select, the rewrite stops, because
			// dropping it would change the result.
			if (outer == null || outer.GetTables() == null || outer.GetTables().Size() != 1 || !IsBareStar(outer.GetColumns())
				|| outer.GetCriteria() != null || outer.GetHavingClause() != null || outer.IsDistinct() || outer.GetLimitExpr() != null || outer.GetOffsetExpr() != null
				|| (outer.GetGroupBy() != null && outer.GetGroupBy().Size() > 0) || (outer.GetOrderBy() != null && outer.GetOrderBy().Size() > 0))
			{
				return;
			}
			SqlTable table = outer.GetTable();
			// A join on the single table also stops the rewrite, as does a nested query that is
			// not a plain select.
			SqlSelectStatement inner = table.IsNestedQueryTable() && !table.HasJoin() ? table.GetQuery() as SqlSelectStatement : null;
			if (inner == null)
			{
				return;
			}
			// Every inner clause replaces the outer one, nulls included, so the outer statement
			// ends up holding exactly the inner select's clauses.
			outer.SetColumns(inner.GetColumns());
			outer.SetTables(inner.GetTables());
			outer.SetCriteria(inner.GetCriteria());
			outer.SetHavingClause(inner.GetHavingClause());
			outer.SetGroupBy(inner.GetGroupBy());
			outer.SetOrderBy(inner.GetOrderBy());
			outer.SetLimitExpr(inner.GetLimitExpr());
			outer.SetOffsetExpr(inner.GetOffsetExpr());
			outer.SetDistinct(inner.IsDistinct());
		}

		private static bool IsBareStar(SqlCollection<SqlColumn> columns)
		{
			if (columns == null || columns.Size() != 1)
			{
				return false;
			}
			SqlColumn column = columns.Get(0);
			// A star qualified by a table, such as x.*, counts only when it is a
			// SqlWildcardColumn.
			return column is SqlWildcardColumn || (column.GetTable() == null && column.GetColumnName() == "*");
		}
	}
}
