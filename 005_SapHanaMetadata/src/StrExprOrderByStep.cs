using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Takes string literals out of ORDER BY: sorting on a constant text orders nothing, and some
	/// sources reject it. An ORDER BY left empty is dropped; in every query.
	/// </summary>
	sealed class StrExprOrderByStep : NormalizationStepBase
	{
		public StrExprOrderByStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.StrExprOrderBy, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlQueryStatement query = s as SqlQueryStatement;
					if (query == null || query.GetOrderBy() == null)
					{
						return;
					}
					SqlCollection<SqlExpression> kept = new SqlCollection<SqlExpression>(query.GetOrderBy().FindAll(e => !IsText(e)));
					if (kept.Size() != query.GetOrderBy().Size())
					{
						query.SetOrderBy(kept.Size() == 0 ? null : kept);
					}
				});
			}
			catch (Exception e)
			{
				this.K.Add(e);
			}
		}

		protected internal override bool IsApplicable(SqlStatement statement)
		{
			return NormalizationStepBase.u(statement);
		}

		private static bool IsText(SqlExpression e)
		{
			return e is SqlValueExpression && e.Evaluate().GetValueType() == SqlValueType.STRING;
		}
	}
}
