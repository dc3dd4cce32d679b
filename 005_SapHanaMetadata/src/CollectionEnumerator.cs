using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Walks a list by position (MoveNext, then Current or get_Current), so the list may change
	/// while it runs. Current sits in the small base class because one class cannot declare both
	/// Current and get_Current.
	/// </summary>
	internal sealed class CollectionEnumerator<T> : CollectionEnumeratorState<T>, IDisposable
	{
		private readonly IList<T> items;
		private int position = -1;

		public CollectionEnumerator(IList<T> items)
		{
			this.items = items;
		}

		public bool MoveNext()
		{
			if (this.items == null || ++this.position >= this.items.Count)
			{
				this.current = default(T);
				return false;
			}
			this.current = this.items[this.position];
			return true;
		}

		public T get_Current() { return this.current; }

		public void Dispose()
		{
			this.position = int.MaxValue - 1;
		}
	}

	internal abstract class CollectionEnumeratorState<T>
	{
		protected T current;

		public T Current { get { return this.current; } }
	}
}
