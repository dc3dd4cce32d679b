using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Rewrites the tables of a query by mode (K and SetMode set it): 1 reads the tables from the
	/// local cache, where they are kept by name alone, so catalog and schema are left out; 3
	/// ignores the database, leaving out the catalog. Other modes change nothing.
	/// </summary>
	internal class QueryRewriter : SqlModifier
	{
		private int mode;

		public void K(int mode)
		{
			this.mode = mode;
		}

		public void SetMode(int mode)
		{
			this.mode = mode;
		}

		protected override SqlTable Visit(SqlTable table)
		{
			table = base.Visit(table);
			if (table == null || !table.IsSourceTable() || (table.GetCatalog() == null && (mode != 1 || table.GetSchema() == null)))
			{
				return table;
			}
			if (mode == 1)
			{
				return new SqlTable.Builder(table).SetCatalog(null).SetSchema(null).Build();
			}
			if (mode == 3)
			{
				return new SqlTable.Builder(table).SetCatalog(null).Build();
			}
			return table;
		}
	}
}
