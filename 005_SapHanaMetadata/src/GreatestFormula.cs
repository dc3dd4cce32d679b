/*
 * GREATEST call typed by promotion across its operands. Operands are scanned left to right, and an
 * operand's type replaces the current one when TypeCompatibility.ShouldPromote says so. The value
 * from the base evaluation is converted to that type, and null is returned unchanged.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    using System;

    using EvdeFen.Sql;

    internal sealed class GreatestFormula : FunctionFormula
	{
		private ResultDataType resultType;

		public GreatestFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "GREATEST", formulas) {}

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
				int arglen = OperandCount();
				for (int ai = 0; ai < arglen; ai++)
				{
					ResultDataType t = GetOperand(ai).GetResultDataType(context);
					if (this.resultType == null || TypeCompatibility.ShouldPromote(this.resultType.DataType, t.DataType))
					{
						this.resultType = t;
					}
				}

				// With no operands no type is found, and the call is rejected.
				if (this.resultType == null)
				{
					throw MessageFormatter.CreateException("Formula", "Invalid GREATEST expression.", new object[0]);
				}
			}
			return this.resultType;
		}
	}
}
