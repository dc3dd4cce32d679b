/*
 * Returns the current row number from the evaluation context, which is cast to ExecutionOptions.
 * Operands and the result set are not used.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    using System;

	using EvdeFen.Sql;

	internal sealed class RowNumberFormula : FunctionFormula
	{
		public RowNumberFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "_ROW_NUMBER_", formulas) {}

		public override Object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			return ((ExecutionOptions)context).GetRowNumber();
		}
	}
}
