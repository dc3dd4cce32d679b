/*
 * Gives a fixed string as a formula's value, with a result type sized by the string's length.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>A literal taken as its text.</summary>
	internal sealed class LiteralFormula : FormulaBase
	{
		private readonly string literal;

		public LiteralFormula(string literal)
		{
			this.literal = literal;
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			return this.literal;
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			int length = this.literal == null ? 0 : this.literal.Length;
			// Both sizes are the character count, or 0 for a null literal, so "abc" gives 3 and 3.
			return new ResultDataType(16, length, length, 0);
		}

		public override bool ResultIsConstant()
		{
			return true;
		}
	}
}
