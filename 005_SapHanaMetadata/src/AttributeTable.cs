using System.Collections.Specialized;

namespace SapHana.Metadata
{
	/// <summary>
	/// A keyed table in insertion order (an IDictionary). A reads (null when missing); F, Put and Set
	/// store; O counts; e enumerates the keys.
	/// </summary>
	internal class AttributeTable : OrderedDictionary
	{
		public AttributeTable()
		{
		}

		public AttributeTable(int capacity) : base(capacity)
		{
		}

		public object A(object key) { return this[key]; }
		public bool ContainsKey(object key) { return key != null && this.Contains(key); }
		public void F(object key, object value) { this[key] = value; }
		public void Put(object key, object value) { this[key] = value; }
		public void Set(object key, object value) { this[key] = value; }
		public int O() { return this.Count; }
		public AttributeEnumerator e() { return new AttributeEnumerator(this.Keys); }
	}
}
