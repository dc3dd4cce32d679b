namespace SapHana.Metadata
{
	/// <summary>The query clause an evaluation result reports unsupported parts under.</summary>
	internal enum OperationRank
	{
		Where
	}
}
