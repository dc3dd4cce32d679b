/*
 * A normalization step driven through the ExpressionRewriter callbacks. MatchesSourceTable picks
 * the IN conditions to change, and RemapColumn builds the EXISTS condition that replaces each one.
 * Transform applies this to every statement that ConditionRewriter.ForEachStatement reaches. Any
 * exception is collected in K instead of being thrown.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a semi-join given as "x IN (SELECT t.y FROM t ...)" as
	/// "EXISTS (SELECT t.y FROM t ... AND t.y = x)", in every query of the statement. NOT IN is left
	/// as it is, since NOT EXISTS treats NULLs differently.
	/// </summary>
	sealed class SemiAntiJoinExistsNormalizer : NormalizationStepBase, ExpressionRewriter
	{
		public SemiAntiJoinExistsNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.SemiAntiJoinEXISTS, metadata, errors)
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
			SqlCriteria c = expression as SqlCriteria;
			// The exact type checks keep subclasses of SqlCriteria out. The left side must be a
			// column and the right side a subquery.
			if (c == null || (c.GetType() != typeof(SqlCriteria) && c.GetType() != typeof(SqlConditionInSelect))
				|| c.GetOperator() != ComparisonType.IN || !(c.GetLeft() is SqlGeneralColumn) || !(c.GetRight() is SqlSubQueryExpression))
			{
				return false;
			}
			SqlSelectStatement query = ((SqlSubQueryExpression)c.GetRight()).GetQuery() as SqlSelectStatement;
			// The subquery must return one named, non-star column, because the added equality
			// needs that column. It must also have no limit or offset, which would change which
			// rows exist.
			return query != null && query.GetColumns() != null && query.GetColumns().Size() == 1 && query.GetColumns().Get(0) is SqlGeneralColumn
				&& query.GetColumns().Get(0).GetColumnName() != "*" && !(query.GetColumns().Get(0) is SqlWildcardColumn)
				&& query.GetLimitExpr() == null && query.GetOffsetExpr() == null;
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlCriteria c = (SqlCriteria)expression;
			// The rewrite works on a clone, so the original subquery is left unchanged.
			SqlSelectStatement query = (SqlSelectStatement)((SqlSubQueryExpression)c.GetRight()).GetQuery().Clone();
			SqlColumn inner = query.GetColumns().Get(0);
			List<SqlExpression> where = ConditionRewriter.Split(query.GetCriteria(), SqlLogicalOperator.And);
			where.Add(new SqlCriteria(new SqlGeneralColumn(inner.GetTable(), inner.GetColumnName()), ComparisonType.EQUAL, c.GetLeft()));
			query.SetCriteria(ConditionRewriter.Combine(where, SqlLogicalOperator.And));
			return new SqlConditionExists(query);
		}
	}
}
