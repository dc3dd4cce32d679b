// Stand-in for outside engine code (EvdeFen.Sql): one schema of the metadata.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class SchemaInfo
	{
		private readonly string catalog;
		private readonly string schema;
		private readonly IList<string> additionalInfo;

		public SchemaInfo(string catalog, string schema, IList<string> addinfo)
		{
			this.catalog = catalog;
			this.schema = schema;
			this.additionalInfo = addinfo;
		}

		public string GetCatalogName() { return this.catalog; }
		public string GetSchemaName() { return this.schema; }
	}
}
