using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>left IN (SELECT ...): a comparison whose right side is a subquery.</summary>
	internal class SqlConditionInSelect : SqlCriteria
	{
		public SqlConditionInSelect(SqlExpression left, ComparisonType op, SqlSubQueryExpression right) : base(left, op, right)
		{
		}
	}
}
