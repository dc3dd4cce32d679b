// Stand-in for outside engine code (EvdeFen.Sql): the ordered list the syntax tree keeps its
// parts in.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class SqlCollection<T> : List<T>
	{
		public SqlCollection()
		{
		}

		public SqlCollection(IEnumerable<T> items) : base(items)
		{
		}

		public int Size()
		{
			return Count;
		}

		public T Get(int index)
		{
			return this[index];
		}

		public void Set(int index, T item)
		{
			this[index] = item;
		}

		public void Add(int index, T item)
		{
			Insert(index, item);
		}
	}
}
