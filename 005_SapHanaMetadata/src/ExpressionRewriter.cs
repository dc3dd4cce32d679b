using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A rule for ConditionRewriter.K: which nodes of an expression tree it replaces, and with
	/// what. parent is the node that holds the expression, or null at the top.
	/// </summary>
	internal interface ExpressionRewriter
	{
		bool MatchesSourceTable(SqlExpression expression, SqlExpression parent);

		SqlExpression RemapColumn(SqlExpression expression, SqlExpression parent);
	}
}
