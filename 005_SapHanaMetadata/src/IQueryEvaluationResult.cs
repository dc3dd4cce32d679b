namespace SapHana.Metadata
{
	/// <summary>
	/// The answer of IQueryEvaluation: complete, partial or none, with the unsupported parts of the
	/// query either by clause (GetUnsupportedOperations) or as a flat list when that map is null.
	/// </summary>
	internal interface IQueryEvaluationResult
	{
		ResultInfo GetResultInfo();
		IndexMap<OperationRank, ItemList3<object>> GetUnsupportedOperations();
		ItemList3<object> GetUnsupportedElements();
	}
}
