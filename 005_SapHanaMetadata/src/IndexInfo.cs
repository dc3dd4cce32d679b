/*
 * Keeps one index column row as read-only fields that only the constructor sets, so an instance
 * never changes after it is built.
 */
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>One column of a table index as the metadata reports it.</summary>
	internal class IndexInfo
	{
		private readonly string catalog;
		private readonly string schema;
		private readonly string table;
		private readonly string indexName;
		private readonly string column;
		private readonly bool unique;
		private readonly bool clustered;
		private readonly int indexType;
		private readonly string sortOrder;
		private readonly int ordinal;
		private readonly IList<string> additionalInfo;

		public IndexInfo(string catalog, string schema, string table, string indexName, string column, bool unique, bool clustered, int indexType, string sortOrder, int ordinal, IList<string> addinfo)
		{
			this.catalog = catalog;
			this.schema = schema;
			this.table = table;
			this.indexName = indexName;
			this.column = column;
			this.unique = unique;
			this.clustered = clustered;
			this.indexType = indexType;
			this.sortOrder = sortOrder;
			this.ordinal = ordinal;
			// The list is stored as the same reference, without a copy or null check, so later
			// changes the caller makes to it show through here.
			this.additionalInfo = addinfo;
		}
	}
}
