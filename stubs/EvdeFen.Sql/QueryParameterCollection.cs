// Stand-in for outside engine code (EvdeFen.Sql): the parameters of a query, in binding order.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class QueryParameterCollection : List<QueryParameter>
	{
		public int Size()
		{
			return Count;
		}

		public QueryParameter Get(int index)
		{
			return this[index];
		}
	}
}
