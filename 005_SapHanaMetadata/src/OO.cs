namespace SapHana.Metadata
{
	/// <summary>Accepts visitors over the entries of a structure holding T values.</summary>
	internal interface OO<T>
	{
		void Visit<TKey>(dA<TKey, T> visitor);
	}
}
