using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>A stack: H(item) pushes, H() pops, C peeks and L counts.</summary>
	internal sealed class SimpleStack<T>
	{
		private readonly Stack<T> items = new Stack<T>();

		public void H(T item)
		{
			items.Push(item);
		}

		public T H()
		{
			return items.Pop();
		}

		public T C()
		{
			return items.Peek();
		}

		public int L()
		{
			return items.Count;
		}
	}
}
