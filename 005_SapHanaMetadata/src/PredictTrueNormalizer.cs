using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Takes out the conditions that are always true: a comparison of a literal with the same
	/// literal (1 = 1), and TRUE itself. "x AND TRUE" becomes x, "x OR TRUE" becomes TRUE, and a
	/// WHERE or HAVING that is TRUE is dropped; in every query of the statement.
	/// </summary>
	sealed class PredictTrueNormalizer : NormalizationStepBase, ExpressionRewriter
	{
		public PredictTrueNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.PredictTrue, metadata, errors)
		{
		}

		protected internal override void Transform(SqlStatement statement)
		{
			try
			{
				ConditionRewriter.ForEachStatement(statement, s =>
				{
					SqlExpression criteria = ConditionRewriter.K(s.GetCriteria(), null, this);
					if (!ReferenceEquals(criteria, s.GetCriteria()))
					{
						s.SetCriteria(ConditionRewriter.IsTrue(criteria) ? null : ConditionRewriter.AsCondition(criteria));
					}
					SqlSelectStatement select = s as SqlSelectStatement;
					SqlExpression having = select == null ? null : ConditionRewriter.K(select.GetHavingClause(), null, this);
					if (select != null && !ReferenceEquals(having, select.GetHavingClause()))
					{
						select.SetHavingClause(ConditionRewriter.IsTrue(having) ? null : ConditionRewriter.AsCondition(having));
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
			return NormalizationStepBase.u(statement) || NormalizationStepBase.v(statement);
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			return expression != null && (expression.GetType() == typeof(SqlCondition) || IsTrueComparison(expression));
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			if (IsTrueComparison(expression))
			{
				return SqlValueExpression.GetTrueValueInstance();
			}
			SqlCondition c = (SqlCondition)expression;
			SqlExpression left = ConditionRewriter.K(c.GetLeft(), expression, this);
			SqlExpression right = ConditionRewriter.K(c.GetRight(), expression, this);
			bool leftTrue = ConditionRewriter.IsTrue(left);
			bool rightTrue = ConditionRewriter.IsTrue(right);
			if (c.GetLogicOp() == SqlLogicalOperator.And && (leftTrue || rightTrue))
			{
				return leftTrue ? right : left;
			}
			if (c.GetLogicOp() == SqlLogicalOperator.Or && (leftTrue || rightTrue))
			{
				return SqlValueExpression.GetTrueValueInstance();
			}
			return ReferenceEquals(left, c.GetLeft()) && ReferenceEquals(right, c.GetRight()) ? expression : new SqlCondition(left, c.GetLogicOp(), right);
		}

		/// <summary>"v = v", "v &gt;= v" or "v &lt;= v" for one non-null literal v, or "TRUE = TRUE".</summary>
		private static bool IsTrueComparison(SqlExpression e)
		{
			SqlCriteria c = e as SqlCriteria;
			if (c == null || c.GetType() != typeof(SqlCriteria) || !(c.GetLeft() is SqlValueExpression) || !ConditionRewriter.Same(c.GetLeft(), c.GetRight()))
			{
				return false;
			}
			SqlValueType type = c.GetLeft().Evaluate().GetValueType();
			return type != SqlValueType.NULL && type != SqlValueType.PARAMETER
				&& (c.GetOperator() == ComparisonType.EQUAL || c.GetOperator() == ComparisonType.BIGGER_EQUAL || c.GetOperator() == ComparisonType.SMALLER_EQUAL);
		}
	}
}
