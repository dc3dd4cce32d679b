using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Puts the column first in comparisons written value-first: "5 &lt; a" becomes "a &gt; 5", in
	/// the WHERE, HAVING and select list of each statement the walk reaches.
	/// </summary>
	internal sealed class CriteriaVisitor : SqlModifier, ExpressionRewriter
	{
		protected override bool Modify(SqlStatement statement)
		{
			bool changed = ConditionRewriter.RewriteStatement(statement, this);
			return base.Modify(statement) || changed;
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			SqlCriteria c = expression as SqlCriteria;
			return c != null && c.GetType() == typeof(SqlCriteria) && c.GetLeft() is SqlValueExpression && c.GetRight() is SqlColumn
				&& Mirror(c.GetOperator()) != ComparisonType.FALSE;
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlCriteria c = (SqlCriteria)expression;
			return new SqlCriteria(c.GetRight(), Mirror(c.GetOperator()), c.GetLeft());
		}

		/// <summary>The operator with its sides swapped; FALSE for one that cannot be swapped.</summary>
		private static ComparisonType Mirror(ComparisonType op)
		{
			switch (op)
			{
				case ComparisonType.EQUAL:
				case ComparisonType.NOT_EQUAL:
					return op;
				case ComparisonType.BIGGER: return ComparisonType.SMALLER;
				case ComparisonType.BIGGER_EQUAL: return ComparisonType.SMALLER_EQUAL;
				case ComparisonType.SMALLER: return ComparisonType.BIGGER;
				case ComparisonType.SMALLER_EQUAL: return ComparisonType.BIGGER_EQUAL;
				default: return ComparisonType.FALSE;
			}
		}
	}
}
