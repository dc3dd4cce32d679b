using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Collects foreign key metadata rows in the order they are added.</summary>
	internal class ForeignKeyList
	{
		private readonly List<ForeignKeyInfo> items = new List<ForeignKeyInfo>();

		public void AddItem(ForeignKeyInfo item)
		{
			items.Add(item);
		}

		public ForeignKeyInfo[] ToArray()
		{
			return items.ToArray();
		}
	}
}
