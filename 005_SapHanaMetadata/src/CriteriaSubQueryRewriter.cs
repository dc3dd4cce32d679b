using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes "x IN (SELECT ...)" and "x NOT IN (SELECT ...)" comparisons as IN-select condition
	/// nodes, the form the engine evaluates subquery membership in, in the WHERE, HAVING and
	/// select list of the statement. The option names the normalization the rewriter runs for.
	/// </summary>
	internal sealed class CriteriaSubQueryRewriter : NormalizerChainLink, ExpressionRewriter
	{
		public CriteriaSubQueryRewriter(NormalizationOptions option, NormalizerChainLink successor, IList<Exception> errors) : base(successor, errors)
		{
		}

		public override void Apply(SqlStatement statement, IDataMetadata metadata)
		{
			ConditionRewriter.RewriteStatement(statement, this);
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			SqlCriteria c = expression as SqlCriteria;
			return c != null && c.GetType() == typeof(SqlCriteria) && c.GetRight() is SqlSubQueryExpression
				&& (c.GetOperator() == ComparisonType.IN || c.GetOperator() == ComparisonType.NOT_IN);
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlCriteria c = (SqlCriteria)expression;
			return new SqlConditionInSelect(c.GetLeft(), c.GetOperator(), (SqlSubQueryExpression)c.GetRight());
		}
	}
}
