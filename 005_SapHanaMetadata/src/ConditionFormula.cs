/*
 * Evaluates AND or OR over two sub-formulas under three-valued logic, skipping the right side when
 * the left already decides the result.
 */
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>left AND/OR right under three-valued logic (null is unknown).</summary>
	internal sealed class ConditionFormula : FormulaBase
	{
		private static readonly ResultDataType BooleanType = new ResultDataType(3, 1, 1, 0);
		private readonly IFormula left;
		private readonly SqlLogicalOperator op;
		private readonly IFormula right;

		public ConditionFormula(IFormula left, SqlLogicalOperator op, IFormula right)
		{
			this.left = left;
			this.op = op;
			this.right = right;
		}

		private static bool? Truth(object value)
		{
			// A null value stays unknown. Any other value goes through Convert.ToBoolean, so a
			// non-boolean value that it cannot convert throws.
			return value == null ? null : System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			bool? a = Truth(this.left.Evaluate(context, rset));
			// The decisive value is true for OR and false for AND. For AND: left false returns
			// false without evaluating right; left null and right false gives false; left null and
			// right true gives null.
			bool decisive = this.op == SqlLogicalOperator.Or;
			if (a == decisive) return decisive;
			bool? b = Truth(this.right.Evaluate(context, rset));
			if (b == decisive) return decisive;
			if (a == null || b == null) return null;
			return !decisive;
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			return BooleanType;
		}

		public override bool ResultIsConstant()
		{
			// The result is constant only when both sides are constant.
			return this.left.ResultIsConstant() && this.right.ResultIsConstant();
		}
	}
}
