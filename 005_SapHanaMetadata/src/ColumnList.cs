using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Collects column metadata in order; R is the count and ajU reads by position.</summary>
	internal class ColumnList
	{
		private readonly List<ColumnInfo> items = new List<ColumnInfo>();

		public ColumnList()
		{
		}

		public ColumnList(ColumnInfo[] columns)
		{
			items.AddRange(columns);
		}

		public void AddItem(ColumnInfo item)
		{
			items.Add(item);
		}

		public int R()
		{
			return items.Count;
		}

		public ColumnInfo ajU(int index)
		{
			return items[index];
		}

		public ColumnInfo[] ToArray()
		{
			return items.ToArray();
		}
	}
}
