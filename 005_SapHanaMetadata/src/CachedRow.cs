namespace SapHana.Metadata
{
	/// <summary>One row kept by RowCache under its position.</summary>
	internal sealed class CachedRow
	{
	}
}
