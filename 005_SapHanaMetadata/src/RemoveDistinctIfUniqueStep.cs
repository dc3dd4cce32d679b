using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Drops DISTINCT from a grouped query whose select list holds every GROUP BY expression: each
	/// row then stands for its own group, so the rows are already unique; in every query.
	/// </summary>
	sealed class RemoveDistinctIfUniqueStep : NormalizationStepBase
	{
		public RemoveDistinctIfUniqueStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.RemoveDistinctIfColumnUnique, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlSelectStatement select = s as SqlSelectStatement;
					if (select == null || !select.IsDistinct() || select.GetGroupBy() == null || select.GetGroupBy().Size() == 0 || select.GetColumns() == null)
					{
						return;
					}
					foreach (SqlExpression key in select.GetGroupBy())
					{
						if (!select.GetColumns().Exists(c => ConditionRewriter.Same(Plain(c), Plain(key))))
						{
							return;
						}
					}
					select.SetDistinct(false);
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

		/// <summary>A plain column without its alias, so "a AS x" matches a GROUP BY on a.</summary>
		private static SqlExpression Plain(SqlExpression e)
		{
			SqlGeneralColumn c = e as SqlGeneralColumn;
			return c == null || c is SqlWildcardColumn ? e : new SqlGeneralColumn(c.GetTable(), c.GetColumnName());
		}
	}
}
