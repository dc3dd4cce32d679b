// Stand-in for outside engine code (EvdeFen.Sql): one table or view of the metadata, holding what
// the provider reads.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class TableInfo
	{
		private readonly string catalog;
		private readonly string schema;
		private readonly string name;
		private readonly string tableType;
		private readonly string displayName;
		private readonly string remarks;
		private readonly bool isSystem;
		private readonly IList<string> additionalInfo;

		public TableInfo(string catalog, string schema, string name, string tableType, string displayName, string remarks, bool isSystem, IList<string> addinfo)
		{
			this.catalog = catalog;
			this.schema = schema;
			this.name = name;
			this.tableType = tableType;
			this.displayName = displayName;
			this.remarks = remarks;
			this.isSystem = isSystem;
			this.additionalInfo = addinfo;
		}

		public string GetCatalogName() { return this.catalog; }
		public string GetSchemaName() { return this.schema; }
		public string GetTableName() { return this.name; }
	}
}
