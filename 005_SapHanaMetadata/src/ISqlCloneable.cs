namespace SapHana.Metadata
{
	/// <summary>Marks a syntax-tree node the query decomposer may key and copy.</summary>
	internal interface ISqlCloneable
	{
	}
}
