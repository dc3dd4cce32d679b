// Stand-in for outside engine code (EvdeFen.Sql): one column of a table's primary key.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class PrimaryKeyInfo
	{
		private readonly short keySequence;
		private readonly string keyName;
		private readonly string catalog;
		private readonly string schema;
		private readonly string table;
		private readonly string column;
		private readonly IList<string> additionalInfo;

		public PrimaryKeyInfo(short keySequence, string keyName, string catalog, string schema, string table, string column, IList<string> addinfo)
		{
			this.keySequence = keySequence;
			this.keyName = keyName;
			this.catalog = catalog;
			this.schema = schema;
			this.table = table;
			this.column = column;
			this.additionalInfo = addinfo;
		}

		public string GetColumnName() { return this.column; }
	}
}
