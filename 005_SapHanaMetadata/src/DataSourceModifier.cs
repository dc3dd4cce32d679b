/*
 * Visits each table of a query after the base visit, fills a missing catalog or schema from the
 * connection, and builds a new table only when one of them changes.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Gives the named tables of a query that name no catalog or schema the connection's own.</summary>
	internal class DataSourceModifier : SqlModifier
	{
		private readonly ConnectionWrapper connection;

		public DataSourceModifier(ConnectionWrapper connection)
		{
			this.connection = connection;
		}

		protected override SqlTable Visit(SqlTable table)
		{
			table = base.Visit(table);
			if (table == null || !table.IsSourceTable() || SqlUtilities.IsNoTable(table.GetName()))
			{
				return table;
			}
			string catalog = table.GetCatalog() ?? connection.GetCatalogName();
			string schema = table.GetSchema() ?? connection.GetSchemaName();
			// Returns the same table when nothing was filled in, such as when both parts are set
			// or the connection gives null for each missing one.
			if (catalog == table.GetCatalog() && schema == table.GetSchema())
			{
				return table;
			}
			return new SqlTable.Builder(table).SetCatalog(catalog).SetSchema(schema).Build();
		}
	}
}
