/*
 * Evaluates SQL ABS on its single operand, keeping the operand's numeric kind and reporting the
 * operand's result type.
 */
using System;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>ABS(x); null gives null and the type is the operand's.</summary>
	internal sealed class AbsFormula : FunctionFormula
	{
		public AbsFormula(SqlFormulaColumn column, ItemList3<IFormula> formulas) : base(column, "ABS", formulas) {}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object value = GetOperand(0).Evaluate(context, rset);
			if (value == null) return null;
			if (OperationFormula.IsFloating(value)) return Math.Abs(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			if (value is decimal) return Math.Abs((decimal)value);
			if (value is long) return Math.Abs((long)value);
			// Any value that is not floating, decimal or long is converted to int, so a short -5
			// yields int 5 and a string "-3" parses to 3. int.MinValue makes Math.Abs throw
			// OverflowException.
			return Math.Abs(Convert.ToInt32(value, CultureInfo.InvariantCulture));
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			return GetOperand(0).GetResultDataType(context);
		}
	}
}
