namespace SapHana.Metadata
{
	/// <summary>Kind of a WHEN clause of a MERGE statement.</summary>
	internal enum SqlMergeOpType
	{
		MERGE_UPDATE,
		MERGE_INSERT
	}
}
