/*
 * NEGATE call typed as its first operand and cached. The value comes from the generic function
 * path.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    using EvdeFen.Sql;

    internal sealed class NegateFormula : FunctionFormula
	{
		private ResultDataType resultType;

		public NegateFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "NEGATE", formulas) {}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (this.resultType == null)
			{
				this.resultType = GetOperand(0).GetResultDataType(context);
			}
			return this.resultType;
		}
	}
}
