using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the coder-graph lists (coders, streams, bindings): e holds the items, L appends,
	/// B inserts at an index, u sets a slot, K sizes the list to a number of empty slots, F appends
	/// another list, v counts, J empties.
	/// </summary>
	internal class IOutStreamSetup
	{
		protected internal List<object> e = new List<object>();

		public void L(object item)
		{
			e.Add(item);
		}

		public void B(object item, int index)
		{
			e.Insert(index, item);
		}

		public void u(int index, object item)
		{
			while (e.Count <= index)
			{
				e.Add(null);
			}
			e[index] = item;
		}

		public void K(int count)
		{
			e.Clear();
			for (int index = 0; index < count; index++)
			{
				e.Add(null);
			}
		}

		public void F(IOutStreamSetup other)
		{
			if (other != null)
			{
				e.AddRange(other.e);
			}
		}

		public int v()
		{
			return e.Count;
		}

		public void J()
		{
			e.Clear();
		}
	}
}
