using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Collects table metadata rows in the order they are added.</summary>
	internal class TableList
	{
		private readonly List<TableInfo> items = new List<TableInfo>();

		public void AddItem(TableInfo item)
		{
			items.Add(item);
		}

		public void AddRange(TableInfo[] range)
		{
			if (range != null)
			{
				items.AddRange(range);
			}
		}

		public TableInfo[] ToArray()
		{
			return items.ToArray();
		}
	}
}
