/*
 * Reshapes a select statement in place when it has the exact form one column COUNT(DISTINCT x),
 * with no GROUP BY and no HAVING; any other statement is left unchanged. The original tables,
 * WHERE criteria and parameter list move into a new DISTINCT select of x. The outer statement
 * keeps its COUNT column, which now counts every row, and reads from that inner select as a
 * derived table.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Rewrites "SELECT COUNT(DISTINCT x) FROM ... WHERE ..." (that one column, no GROUP BY) as
	/// "SELECT COUNT(*) FROM (SELECT DISTINCT x FROM ... WHERE ...) COUNT_DISTINCT", for sources
	/// that cannot count distinct values. DISTINCT inside a call is a DISTINCT formula around the
	/// argument.
	/// </summary>
	internal sealed class CountDistinctRewriter : NormalizerChainLink
	{
		public CountDistinctRewriter(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
		{
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			SqlSelectStatement select = statement as SqlSelectStatement;
			// Any shape other than a single column with no grouping and no HAVING returns without
			// changes.
			if (select == null || select.GetColumns() == null || select.GetColumns().Size() != 1
				|| (select.GetGroupBy() != null && select.GetGroupBy().Size() > 0) || select.GetHavingClause() != null)
			{
				return;
			}
			SqlFormulaColumn count = select.GetColumns().Get(0) as SqlFormulaColumn;
			if (count == null || !StringUtil.SD(count.GetColumnName(), "COUNT") || count.GetParameters() == null || count.GetParameters().Size() != 1)
			{
				return;
			}
			SqlFormulaColumn distinct = count.GetParameters().Get(0) as SqlFormulaColumn;
			if (distinct == null || !StringUtil.SD(distinct.GetColumnName(), "DISTINCT") || distinct.GetParameters() == null || distinct.GetParameters().Size() != 1)
			{
				return;
			}
			SqlExpression value = distinct.GetParameters().Get(0);
			SqlSelectStatement inner = new SqlSelectStatement(select.GetDialectProcessor());
			SqlCollection<SqlColumn> innerColumns = new SqlCollection<SqlColumn>();
			// A column argument is used as it is; any other expression is wrapped as an operation
			// column named DISTINCT_VALUE, so the inner select has a named column.
			innerColumns.Add(value as SqlColumn ?? new SqlOperationColumn("DISTINCT_VALUE", value));
			inner.SetColumns(innerColumns);
			inner.SetTables(select.GetTables());
			inner.SetCriteria(select.GetCriteria());
			// The parameter list goes along with the criteria that move into the inner select.
			inner.SetParameterList(select.GetParameterList());
			inner.SetDistinct(true);
			SqlCollection<SqlExpression> star = new SqlCollection<SqlExpression>();
			star.Add(new SqlGeneralColumn(null, "*"));
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			// The COUNT name, alias, alias flag and OVER clause are copied, so only the argument
			// changes to *.
			columns.Add(new SqlFormulaColumn(count.GetColumnName(), count.GetAlias(), star, count.HasAlias(), count.GetOverClause()));
			select.SetColumns(columns);
			// The old table list is cleared before the derived table is set, and the criteria are
			// cleared next, so the filter stays only in the inner select.
			select.SetTables(null);
			select.SetTable(SqlTable.CreateBuilder(null, null, null).SetAlias("COUNT_DISTINCT").SetQuery(inner).Build());
			select.SetCriteria(null);
		}
	}
}
