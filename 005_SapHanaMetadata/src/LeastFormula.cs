/*
 * LEAST call typed the same way as GREATEST. Each operand's type, taken left to right, replaces
 * the current one when TypeCompatibility.ShouldPromote allows it. The value computed by the base
 * evaluation is then converted to that type, and null is returned unchanged.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    using System;

    using EvdeFen.Sql;
    using SapHana.Metadata;

    internal sealed class LeastFormula : FunctionFormula
	{
		private ResultDataType resultType;

		public LeastFormula(SqlFormulaColumn column, ItemList3<EvdeFen.Sql.IFormula> formulas) : base(column, "LEAST", formulas) {}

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
				// An empty operand list leaves the type null and raises an error.
				if (this.resultType == null)
				{
					throw MessageFormatter.CreateException("Formula", "Invalid LEAST expression.", new object[0]);
				}
			}

			return this.resultType;
		}
	}
}
