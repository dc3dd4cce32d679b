/*
 * Evaluates POWER by evaluating both operand formulas, converting each to double with the
 * invariant culture and raising the first to the second; the result type is always the same double
 * type.
 */
using System;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>POWER(x, y) computed in double; a null operand gives null.</summary>
	internal sealed class PowerFormula : FunctionFormula
	{
		private static readonly ResultDataType DoubleType = new ResultDataType(8, 15, 15, 0);

		public PowerFormula(SqlFormulaColumn column, ItemList3<IFormula> formulas) : base(column, "POWER", formulas) {}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object x = GetOperand(0).Evaluate(context, rset);
			object y = GetOperand(1).Evaluate(context, rset);
			// Both operands are evaluated before this check, and either being null makes the whole
			// result null.
			if (x == null || y == null) return null;
			// For example, operands 2 and "10" give 1024.0.
			return Math.Pow(Convert.ToDouble(x, CultureInfo.InvariantCulture), Convert.ToDouble(y, CultureInfo.InvariantCulture));
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			return DoubleType;
		}
	}
}
