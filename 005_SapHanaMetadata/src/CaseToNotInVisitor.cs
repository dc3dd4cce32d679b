using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Replaces AND-ed inequalities on one column with NOT IN: "a &lt;&gt; 1 AND a &lt;&gt; 2"
	/// becomes "a NOT IN (1, 2)".
	/// </summary>
	internal sealed class CaseToNotInVisitor : SqlModifier, ExpressionRewriter
	{
		protected override bool Modify(SqlStatement statement)
		{
			bool changed = ConditionRewriter.RewriteStatement(statement, this);
			return base.Modify(statement) || changed;
		}

		public bool MatchesSourceTable(SqlExpression expression, SqlExpression parent)
		{
			return ConditionRewriter.HasComparisonGroup(expression, SqlLogicalOperator.And, ComparisonType.NOT_EQUAL);
		}

		public SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent)
		{
			return ConditionRewriter.GroupComparisons(expression, SqlLogicalOperator.And, ComparisonType.NOT_EQUAL, ComparisonType.NOT_IN, this);
		}
	}
}
