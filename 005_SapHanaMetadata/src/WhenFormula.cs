using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>WHEN condition THEN value of a CASE; alone it yields the value when the condition holds.</summary>
	internal sealed class WhenFormula : FormulaBase
	{
		private readonly IFormula when;
		private readonly IFormula then;

		public WhenFormula(IFormula when, IFormula then)
		{
			this.when = when;
			this.then = then;
		}

		public IFormula GetWhen() { return this.when; }
		public IFormula GetThen() { return this.then; }

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object condition = this.when.Evaluate(context, rset);
			return condition is bool && (bool)condition ? this.then.Evaluate(context, rset) : null;
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			return this.then.GetResultDataType(context);
		}
	}
}
