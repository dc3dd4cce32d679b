// Stand-in for outside engine code (EvdeFen.Sql): what the query normalizer asks of the database
// metadata: the default catalog and schema, and the tables and views that match a name.
namespace EvdeFen.Sql
{
	internal interface IDataMetadata
	{
		string GetDefaultCatalog();
		string GetDefaultSchema();
		TableInfo[] GetTableMetadata(string catalog, string schema, string table);
		TableInfo[] GetViewMetadata(string catalog, string schema, string table);
	}
}
