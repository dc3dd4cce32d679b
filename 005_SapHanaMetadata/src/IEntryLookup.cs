namespace SapHana.Metadata
{
	/// <summary>
	/// Gives the size of an entry by its index.
	/// </summary>
	internal interface IEntryLookup
	{
		long GetEntrySize(int index);
	}
}
