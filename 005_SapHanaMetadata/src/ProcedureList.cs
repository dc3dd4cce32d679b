using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Collects procedure metadata rows in the order they are added.</summary>
	internal class ProcedureList
	{
		private readonly List<SpInfo> items = new List<SpInfo>();

		public void AddItem(SpInfo item)
		{
			items.Add(item);
		}

		public SpInfo[] ToArray()
		{
			return items.ToArray();
		}
	}
}
