// Stand-in for outside engine code (EvdeFen.Sql): one stored procedure or function of the metadata.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class SpInfo
	{
		private readonly string catalog;
		private readonly string schema;
		private readonly string name;
		private readonly string specificName;
		private readonly string remarks;
		private readonly bool isFunction;
		private readonly string procedureType;
		private readonly IList<string> additionalInfo;

		public SpInfo(string catalog, string schema, string name, string procedureType, string remarks, IList<string> addinfo)
			: this(catalog, schema, name, name, remarks, false, procedureType, addinfo)
		{
		}

		public SpInfo(string catalog, string schema, string name, string specificName, string remarks, bool isFunction, string procedureType, IList<string> addinfo)
		{
			this.catalog = catalog;
			this.schema = schema;
			this.name = name;
			this.specificName = specificName;
			this.remarks = remarks;
			this.isFunction = isFunction;
			this.procedureType = procedureType;
			this.additionalInfo = addinfo;
		}
	}
}
