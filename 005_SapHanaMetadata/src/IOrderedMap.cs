namespace SapHana.Metadata
{
	/// <summary>A map kept in key order: ao puts, MU gets, Sb lists the keys in order.</summary>
	internal interface IOrderedMap<T0, T1>
	{
		void ao(T0 key, T1 value);
		ItemList3<T0> Sb();
		T1 MU(T0 key);
		void Clear();
	}
}
