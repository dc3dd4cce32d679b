using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Pushes NOT down to the comparisons: NOT (a = 1) becomes a &lt;&gt; 1, NOT (a IN (...))
	/// becomes a NOT IN (...), NOT NOT x becomes x, and NOT (x AND y) becomes NOT x OR NOT y (and
	/// the other way round). A NOT over anything else stays.
	/// </summary>
	internal sealed class CriteriaNotVisitor : SqlModifier, ExpressionRewriter
	{
		protected override bool Modify(SqlStatement statement)
		{
			bool changed = ConditionRewriter.RewriteStatement(statement, this);
			return base.Modify(statement) || changed;
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			return expression is SqlConditionNot;
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			return this.Negate(((SqlConditionNot)expression).GetCondition());
		}

		private SqlExpression Negate(SqlExpression e)
		{
			if (e is SqlConditionNot)
			{
				return ConditionRewriter.K(((SqlConditionNot)e).GetCondition(), null, this);
			}
			if (e != null && e.GetType() == typeof(SqlCondition))
			{
				SqlCondition c = (SqlCondition)e;
				SqlLogicalOperator op = c.GetLogicOp() == SqlLogicalOperator.And ? SqlLogicalOperator.Or : SqlLogicalOperator.And;
				return new SqlCondition(this.Negate(c.GetLeft()), op, this.Negate(c.GetRight()));
			}
			SqlCriteria criteria = e as SqlCriteria;
			if (criteria != null && Negated(criteria.GetOperator()) != ComparisonType.FALSE)
			{
				if (e.GetType() == typeof(SqlCriteria))
				{
					return new SqlCriteria(criteria.GetLeft(), Negated(criteria.GetOperator()), criteria.GetRight());
				}
				if (e.GetType() == typeof(SqlConditionInSelect))
				{
					return new SqlConditionInSelect(criteria.GetLeft(), Negated(criteria.GetOperator()), (SqlSubQueryExpression)criteria.GetRight());
				}
			}
			return new SqlConditionNot(ConditionRewriter.K(e, null, this));
		}

		/// <summary>The opposite comparison; FALSE for one that has none.</summary>
		private static ComparisonType Negated(ComparisonType op)
		{
			switch (op)
			{
				case ComparisonType.EQUAL: return ComparisonType.NOT_EQUAL;
				case ComparisonType.NOT_EQUAL: return ComparisonType.EQUAL;
				case ComparisonType.BIGGER: return ComparisonType.SMALLER_EQUAL;
				case ComparisonType.BIGGER_EQUAL: return ComparisonType.SMALLER;
				case ComparisonType.SMALLER: return ComparisonType.BIGGER_EQUAL;
				case ComparisonType.SMALLER_EQUAL: return ComparisonType.BIGGER;
				case ComparisonType.IS: return ComparisonType.IS_NOT;
				case ComparisonType.IS_NOT: return ComparisonType.IS;
				case ComparisonType.IN: return ComparisonType.NOT_IN;
				case ComparisonType.NOT_IN: return ComparisonType.IN;
				default: return ComparisonType.FALSE;
			}
		}
	}
}
