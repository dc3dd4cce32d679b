using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Tells how much of a query a data access can run itself.</summary>
	internal interface IQueryEvaluation
	{
		IQueryEvaluationResult CanExecute(SQLQuery query);
	}
}
