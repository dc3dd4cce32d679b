using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of a comparer of described items: J holds the property names in column order, kY
	/// orders two items (and is the IComparer order), aaN gives an item's key, aaZ and aYb report
	/// an invalid property index or name.
	/// </summary>
	internal abstract class DescriptorComparerBase<T> : IComparer<T>
	{
		protected static string[] J;

		public abstract int kY(T a, T b);

		protected internal abstract string aaN(T a);

		protected internal abstract void aaZ(int a);

		protected internal abstract void aYb(string a);

		public int Compare(T a, T b)
		{
			return kY(a, b);
		}
	}
}
