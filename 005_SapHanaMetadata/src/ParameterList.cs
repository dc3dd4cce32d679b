using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Collects procedure parameter metadata rows in the order they are added.</summary>
	internal class ParameterList
	{
		private readonly List<SpParameterInfo> items = new List<SpParameterInfo>();

		public void AddItem(SpParameterInfo item)
		{
			items.Add(item);
		}

		public SpParameterInfo[] ToArray()
		{
			return items.ToArray();
		}
	}
}
