using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Replaces, in a select-list item, an unqualified name that is the alias of an earlier
	/// computed item by that item's expression: "SELECT a + b AS s, s * 2" becomes
	/// "SELECT a + b AS s, (a + b) * 2"; in every query.
	/// </summary>
	sealed class ReplaceAliasInProjectionStep : NormalizationStepBase
	{
		public ReplaceAliasInProjectionStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.ReplaceAliasInProjection, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlCollection<SqlColumn> columns = s.GetColumns();
					for (int i = 1; columns != null && i < columns.Size(); i++)
					{
						SqlColumn column = columns.Get(i);
						SqlExpression e = ConditionRewriter.K(column, null, new EarlierAlias(columns, i));
						if (!ReferenceEquals(e, column))
						{
							columns.Set(i, e as SqlColumn ?? new SqlOperationColumn(column.GetAlias(), e, column.HasAlias()));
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

		private sealed class EarlierAlias : ExpressionRewriter
		{
			private readonly SqlCollection<SqlColumn> columns;
			private readonly int count;

			public EarlierAlias(SqlCollection<SqlColumn> columns, int count)
			{
				this.columns = columns;
				this.count = count;
			}

			public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
			{
				return ReplaceAliasInClauseStep.FindAliased(this.columns, expression, this.count) != null;
			}

			public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
			{
				return ReplaceAliasInClauseStep.Unaliased(ReplaceAliasInClauseStep.FindAliased(this.columns, expression, this.count));
			}
		}
	}
}
