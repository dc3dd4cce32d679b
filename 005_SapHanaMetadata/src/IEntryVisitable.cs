namespace SapHana.Metadata
{
	/// <summary>Accepts visitors over the entries of a structure holding T values.</summary>
	internal interface IEntryVisitable<T>
	{
		void Visit<TKey>(IEntryVisitor<TKey, T> visitor);
	}
}
