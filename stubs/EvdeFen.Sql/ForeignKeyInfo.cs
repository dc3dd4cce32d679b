// Stand-in for outside engine code (EvdeFen.Sql): one column pair of a foreign key: the referenced
// (primary) side and the referencing (foreign) side.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class ForeignKeyInfo
	{
		private readonly short keySequence;
		private readonly string pkCatalog;
		private readonly string pkSchema;
		private readonly string pkTable;
		private readonly string pkColumn;
		private readonly string fkCatalog;
		private readonly string fkSchema;
		private readonly string fkTable;
		private readonly string fkColumn;
		private readonly string pkName;
		private readonly string fkName;
		private readonly int deferrability;
		private readonly IList<string> additionalInfo;

		public ForeignKeyInfo(short keySequence, string pkCatalog, string pkSchema, string pkTable, string pkColumn, string fkCatalog, string fkSchema, string fkTable, string fkColumn, string pkName, string fkName, int deferrability, IList<string> addinfo)
		{
			this.keySequence = keySequence;
			this.pkCatalog = pkCatalog;
			this.pkSchema = pkSchema;
			this.pkTable = pkTable;
			this.pkColumn = pkColumn;
			this.fkCatalog = fkCatalog;
			this.fkSchema = fkSchema;
			this.fkTable = fkTable;
			this.fkColumn = fkColumn;
			this.pkName = pkName;
			this.fkName = fkName;
			this.deferrability = deferrability;
			this.additionalInfo = addinfo;
		}
	}
}
