using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The typed list of the provider (a List that callers also cast to List and IList). The
	/// short names are the ones callers use: Mr/Get/GetAt/GetItem read a slot, Sl/Size/GetCount/
	/// Length count, q(i, x) overwrites, i(i, x) inserts, K removes, v appends another list, i/Iterator enumerate.
	/// </summary>
	internal class ItemList3<T> : List<T>
	{
		public ItemList3()
		{
		}

		public ItemList3(int capacity) : base(capacity)
		{
		}

		public T Get(int index) { return this[index]; }
		public T GetAt(int index) { return this[index]; }
		public T GetItem(int index) { return this[index]; }
		public T Mr(int index) { return this[index]; }
		public int GetCount() { return this.Count; }
		public int Length() { return this.Count; }
		public int Size() { return this.Count; }
		public int Sl() { return this.Count; }
		public void K(int index) { this.RemoveAt(index); }
		public void q(int index, T item) { this[index] = item; }
		public void i(int index, T item) { this.Insert(index, item); }
		public void v(IEnumerable<T> items) { this.AddRange(items); }
		public T[] q(Type elementType) { return this.ToArray(); }
		public T[] ToArray(Type elementType) { return this.ToArray(); }
		public CollectionEnumerator<T> i() { return new CollectionEnumerator<T>(this); }
		public CollectionEnumerator<T> Iterator() { return new CollectionEnumerator<T>(this); }
	}
}
