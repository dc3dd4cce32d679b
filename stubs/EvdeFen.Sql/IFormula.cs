// Stand-in for outside engine code (EvdeFen.Sql): the formula contract the project's formula
// classes implement. Interface only; the implementations are the project's own.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal interface IFormula
	{
		object Evaluate(FormulaEvaluationContext context, IResultSet rset);
		ResultDataType GetResultDataType(FormulaEvaluationContext context);
		bool ResultIsConstant();
	}
}
