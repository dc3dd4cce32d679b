/*
 * ISNULL call typed as its first operand. The value from the base function evaluation is converted
 * to that type, and a null value is returned unchanged.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    using System;

	using EvdeFen.Sql;

	internal sealed class IsNullFormula : FunctionFormula
	{
		private ResultDataType resultType;

		public IsNullFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "ISNULL", formulas) {}

		public override Object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			Object obj = base.Evaluate(context, rset);
			if (obj == null)
			{
				return null;
			}

			ResultDataType rtype = GetResultDataType(context);
			return context.GetConverter().GetValueAsObject(obj, rtype.DataType, rtype.Scale, null);
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (this.resultType == null)
			{
				// Needs at least one operand; the type is fixed on the first call.
				this.resultType = GetOperand(0).GetResultDataType(context);
			}
			return this.resultType;
		}
	}
}
