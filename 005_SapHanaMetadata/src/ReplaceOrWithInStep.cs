using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Replaces OR-ed equalities on one column by IN: "a = 1 OR a = 2 OR b = 3" becomes
	/// "a IN (1, 2) OR b = 3"; in the WHERE and HAVING of every query.
	/// </summary>
	sealed class ReplaceOrWithInStep : NormalizationStepBase, ExpressionRewriter
	{
		public ReplaceOrWithInStep(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.ReplaceOrLogicalOperatorWithInClause, metadata, errors)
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
			return ConditionRewriter.HasComparisonGroup(expression, SqlLogicalOperator.Or, ComparisonType.EQUAL);
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			return ConditionRewriter.GroupComparisons(expression, SqlLogicalOperator.Or, ComparisonType.EQUAL, ComparisonType.IN, this);
		}
	}
}
