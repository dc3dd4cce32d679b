// Stand-in for outside engine code (EvdeFen.Sql): base of the condition nodes of a WHERE, HAVING
// or ON clause (AND/OR, NOT, comparisons, EXISTS, IN (SELECT ...)).
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal class SqlConditionNode : SqlExpression
	{
		public SqlConditionNode()
		{
		}

		/// <summary>True when the condition can be checked row by row without running a subquery.</summary>
		public bool IsEvaluatable()
		{
			return IsEvaluatable(this);
		}

		private static bool IsEvaluatable(SqlExpression e)
		{
			if (e is SqlCondition)
				return IsEvaluatable(((SqlCondition)e).GetLeft()) && IsEvaluatable(((SqlCondition)e).GetRight());
			if (e is SqlConditionNot)
				return IsEvaluatable(((SqlConditionNot)e).GetCondition());
			if (e is SqlCriteria)
				return IsEvaluatable(((SqlCriteria)e).GetLeft()) && IsEvaluatable(((SqlCriteria)e).GetRight());
			return !(e is SqlSubQueryExpression || e is SqlConditionExists || e is SqlConditionInSelect);
		}
	}
}
