namespace SapHana.Metadata
{
	/// <summary>The named inputs of an OAuth script request (F sets one), in the order they were given.</summary>
	internal sealed class HeaderDictionary : AttributeTable
	{
	}
}
