using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Replaces, in GROUP BY or ORDER BY (as the option says), an expression that an aliased
	/// select-list item computes by that item's alias: "SELECT a + b AS s ... ORDER BY a + b"
	/// orders by s; in every query.
	/// </summary>
	sealed class ReplaceByAliasInClauseStep : NormalizationStepBase
	{
		public ReplaceByAliasInClauseStep(IDataMetadata metadata, IList<Exception> errors, NormalizationOptions option) : base(option, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlQueryStatement query = s as SqlQueryStatement;
					if (query == null || query.GetColumns() == null)
					{
						return;
					}
					SqlCollection<SqlExpression> clause = this.f == NormalizationOptions.ReplaceByAliasInGroupBy ? query.GetGroupBy() : query.GetOrderBy();
					for (int i = 0; clause != null && i < clause.Size(); i++)
					{
						SqlExpression entry = clause.Get(i);
						SqlColumn item = query.GetColumns().Find(c => c.HasAlias() && !(c is SqlWildcardColumn)
							&& ConditionRewriter.Same(ReplaceAliasInClauseStep.Unaliased(c), entry));
						if (item != null)
						{
							clause.Set(i, new SqlGeneralColumn(null, item.GetAlias()));
						}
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
	}
}
