/*
 * Evaluates MOD by computing both operands, returning null if either is null, and otherwise
 * leaving the arithmetic to the shared MODULO operation.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>MOD(x, y): the remainder with the sign of x; a null operand gives null.</summary>
	internal sealed class ModFormula : FunctionFormula
	{
		public ModFormula(SqlFormulaColumn column, ItemList3<IFormula> formulas) : base(column, "MOD", formulas) {}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object x = GetOperand(0).Evaluate(context, rset);
			object y = GetOperand(1).Evaluate(context, rset);
			// Both operands are evaluated before the null check.
			if (x == null || y == null) return null;
			return OperationFormula.Compute(SqlOperationType.MODULO, x, y);
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			ResultDataType x = GetOperand(0).GetResultDataType(context);
			ResultDataType y = GetOperand(1).GetResultDataType(context);
			// The result type is y's when ShouldPromote favours promoting x's type toward y's, and
			// x's otherwise.
			return TypeCompatibility.ShouldPromote(x.DataType, y.DataType) ? y : x;
		}
	}
}
