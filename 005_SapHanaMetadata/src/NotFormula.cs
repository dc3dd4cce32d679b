/*
 * Negates the boolean result of one operand formula and keeps SQL's unknown: a null operand value
 * yields null, not true or false.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>NOT condition; unknown stays unknown.</summary>
	internal sealed class NotFormula : FormulaBase
	{
		private static readonly ResultDataType BooleanType = new ResultDataType(3, 1, 1, 0);
		private readonly IFormula operand;

		public NotFormula(IFormula operand)
		{
			this.operand = operand;
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object value = this.operand.Evaluate(context, rset);
			// A non-null value goes through Convert.ToBoolean, so a number counts as false only
			// when it is zero: 0 gives true and 5 gives false.
			return value == null ? null : !System.Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			return BooleanType;
		}

		public override bool ResultIsConstant()
		{
			return this.operand.ResultIsConstant();
		}
	}
}
