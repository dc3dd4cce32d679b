using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>A map kept in the order of its comparer: ao puts (replacing an equal key), MU reads (default when absent), O counts.</summary>
	internal class SortedMap<TKey, TValue> : SortedDictionary<TKey, TValue>
	{
		public SortedMap(IComparer<TKey> comparer) : base(comparer)
		{
		}

		public void ao(TKey key, TValue value)
		{
			this[key] = value;
		}

		public TValue MU(TKey key)
		{
			TValue value;
			return this.TryGetValue(key, out value) ? value : default(TValue);
		}

		public int O()
		{
			return this.Count;
		}
	}
}
