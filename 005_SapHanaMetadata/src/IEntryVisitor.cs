namespace SapHana.Metadata
{
	/// <summary>A visitor over the entries (key TKey) of a structure holding T values; ForwardingVisitor passes it on.</summary>
	internal interface IEntryVisitor<TKey, T>
	{
	}
}
