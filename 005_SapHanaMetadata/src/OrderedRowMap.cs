using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The ordered map of a window's rows: keys are compared as values under the query's execution
	/// context. A key equal to one already held replaces its value.
	/// </summary>
	internal class OrderedRowMap<T0, T1> : IOrderedMap<T0, T1> where T0 : IValue
	{
		private readonly SortedDictionary<T0, T1> entries;

		public OrderedRowMap(IExecutionContext context)
		{
			this.entries = new SortedDictionary<T0, T1>(Comparer<T0>.Create((a, b) => a.CompareValue(b, context)));
		}

		public void ao(T0 key, T1 value)
		{
			this.entries[key] = value;
		}

		public ItemList3<T0> Sb()
		{
			ItemList3<T0> keys = new ItemList3<T0>();
			keys.v(this.entries.Keys);
			return keys;
		}

		public T1 MU(T0 key)
		{
			T1 value;
			this.entries.TryGetValue(key, out value);
			return value;
		}

		public void Clear()
		{
			this.entries.Clear();
		}
	}
}
