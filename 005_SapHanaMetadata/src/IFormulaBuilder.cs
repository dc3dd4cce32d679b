using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Turns the expressions of a statement into formulas the driver evaluates locally.</summary>
	internal interface IFormulaBuilder
	{
		IFormula Build(SqlExpression expr);
	}
}
