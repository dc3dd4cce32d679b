using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Collects the queries of a batch of slices: O adds one, q gives them in order.</summary>
	internal abstract class SliceQueryCollector
	{
		private readonly ItemList3<SqlQueryStatement> statements = new ItemList3<SqlQueryStatement>();

		public virtual void O(SqlQueryStatement statement)
		{
			if (statement != null)
			{
				statements.Add(statement);
			}
		}

		public ItemList3<SqlQueryStatement> q()
		{
			return statements;
		}
	}
}
