using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Drops a DISTINCT that cannot change the result: a select list of aggregates only, with no
	/// GROUP BY, gives exactly one row.
	/// </summary>
	internal sealed class DistinctStep : NormalizerChainLink
	{
		public DistinctStep(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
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
			foreach (SqlColumn column in select.GetColumns())
			{
				if (!(column is SqlFormulaColumn) || !SqlUtilities.IsKnownAggragation(column.GetColumnName()))
				{
					return;
				}
			}
			select.SetDistinct(false);
		}
	}
}
