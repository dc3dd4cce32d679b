using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the formula classes FormulaBuilder creates. A formula is not constant and has no
	/// function unless a subclass says otherwise.
	/// </summary>
	internal abstract class FormulaBase : IFormula
	{
		public abstract object Evaluate(FormulaEvaluationContext context, IResultSet rset);

		public abstract ResultDataType GetResultDataType(FormulaEvaluationContext context);

		public virtual bool ResultIsConstant()
		{
			return false;
		}

		public virtual IFunction GetFunction(FormulaEvaluationContext context)
		{
			return null;
		}
	}
}
