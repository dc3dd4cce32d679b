using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Turns "SELECT DISTINCT a, b FROM ..." into "SELECT a, b FROM ... GROUP BY a, b" when the
	/// select list holds only plain columns (no *) and the query has no GROUP BY.
	/// </summary>
	internal sealed class DistinctQueryFactory : NormalizerChainLink
	{
		public DistinctQueryFactory(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
		{
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			SqlSelectStatement select = statement as SqlSelectStatement;
			if (select == null || !select.IsDistinct() || select.GetColumns() == null || select.GetColumns().Size() == 0
				|| (select.GetGroupBy() != null && select.GetGroupBy().Size() > 0))
			{
				return;
			}
			SqlCollection<SqlExpression> groupBy = new SqlCollection<SqlExpression>();
			foreach (SqlColumn column in select.GetColumns())
			{
				if (!(column is SqlGeneralColumn) || column is SqlWildcardColumn || column.GetColumnName() == "*")
				{
					return;
				}
				groupBy.Add(new SqlGeneralColumn(column.GetTable(), column.GetColumnName()));
			}
			select.SetGroupBy(groupBy);
			select.SetDistinct(false);
		}
	}
}
