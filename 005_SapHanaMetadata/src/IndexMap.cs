using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// A map in insertion order. Get and i return the default value for a missing key; Put and v
	/// set an entry; G counts; s gives the keys.
	/// </summary>
	internal class IndexMap<TKey, TValue> : Dictionary<TKey, TValue>
	{
		public int G() { return this.Count; }

		public TValue Get(TKey key)
		{
			TValue value;
			return key != null && this.TryGetValue(key, out value) ? value : default(TValue);
		}

		public TValue i(TKey key) { return this.Get(key); }
		public void Put(TKey key, TValue value) { this[key] = value; }
		public void v(TKey key, TValue value) { this[key] = value; }
		public KeyCollection s() { return this.Keys; }
	}
}
