using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>A map of settings: v sets, i reads (default when missing), G counts, K enumerates the keys.</summary>
	internal class KeyValueMap<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public int G() { return this.Count; }

		public TValue i(TKey key)
		{
			TValue value;
			return key != null && this.TryGetValue(key, out value) ? value : default(TValue);
		}

		public void v(TKey key, TValue value) { this[key] = value; }
		public KeyEnumerator K() { return new KeyEnumerator(new List<TKey>(this.Keys)); }
	}
}
