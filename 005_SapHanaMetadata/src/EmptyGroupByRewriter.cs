using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Drops a GROUP BY whose only entry is a constant: all rows fall in one group, which is what
	/// the query without GROUP BY gives when it aggregates.
	/// </summary>
	internal sealed class EmptyGroupByRewriter : NormalizerChainLink
	{
		public EmptyGroupByRewriter(NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
		{
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			SqlQueryStatement query = statement as SqlQueryStatement;
			if (query == null || query.GetGroupBy() == null || query.GetGroupBy().Size() != 1)
			{
				return;
			}
			SqlExpression entry = query.GetGroupBy().Get(0);
			if (entry is SqlValueExpression && entry.Evaluate().GetValueType() != SqlValueType.PARAMETER)
			{
				query.SetGroupBy(null);
			}
		}
	}
}
