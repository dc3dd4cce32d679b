/*
 * Stores a left expression, a comparison operator and a right expression as one condition node,
 * and turns the operator into its SQL text.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>A comparison condition: left operator right, e.g. a &gt;= 1 or b IN (1, 2).</summary>
	internal class SqlCriteria : SqlConditionNode
	{
		private readonly SqlExpression left;
		private readonly ComparisonType op;
		private readonly SqlExpression right;

		public SqlCriteria(SqlExpression left, ComparisonType op, SqlExpression right)
		{
			this.left = left;
			this.op = op;
			this.right = right;
		}

		public SqlExpression GetLeft() { return this.left; }
		public ComparisonType GetOperator() { return this.op; }
		public SqlExpression GetRight() { return this.right; }

		public string GetOperatorAsString()
		{
			switch (this.op)
			{
				case ComparisonType.EQUAL: return "=";
				case ComparisonType.NOT_EQUAL: return "<>";
				case ComparisonType.BIGGER: return ">";
				case ComparisonType.BIGGER_EQUAL: return ">=";
				case ComparisonType.SMALLER: return "<";
				case ComparisonType.SMALLER_EQUAL: return "<=";
				// IS_NOT and NOT_IN are mapped explicitly, so their underscores never reach the
				// SQL text.
				case ComparisonType.IS: return "IS";
				case ComparisonType.IS_NOT: return "IS NOT";
				case ComparisonType.NOT_IN: return "NOT IN";
				// Any other operator is written as its enum member name. That name is the SQL text
				// only where it matches the keyword exactly.
				default: return this.op.ToString();
			}
		}
	}
}
