// Stand-in for outside engine code (EvdeFen.Sql): one parameter of a stored procedure or function.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class SpParameterInfo
	{
		private readonly int ordinal;
		private readonly string id;
		private readonly string catalog;
		private readonly string schema;
		private readonly string procedureName;
		private readonly string specificName;
		private readonly string name;
		private readonly int direction;
		private readonly int dataType;
		private readonly int size;
		private readonly int precision;
		private readonly int scale;
		private readonly bool isNullable;
		private readonly bool isReturnValue;
		private readonly string typeName;
		private readonly string remarks;
		private readonly IList<string> additionalInfo;

		public SpParameterInfo(int ordinal, string id, string catalog, string schema, string procedureName, string name, int direction, int dataType, int size, int precision, int scale, bool isNullable, bool isReturnValue, string typeName, string remarks, IList<string> addinfo)
			: this(ordinal, id, catalog, schema, procedureName, procedureName, name, direction, dataType, size, precision, scale, isNullable, isReturnValue, typeName, remarks, addinfo)
		{
		}

		public SpParameterInfo(int ordinal, string id, string catalog, string schema, string procedureName, string specificName, string name, int direction, int dataType, int size, int precision, int scale, bool isNullable, bool isReturnValue, string typeName, string remarks, IList<string> addinfo)
		{
			this.ordinal = ordinal;
			this.id = id;
			this.catalog = catalog;
			this.schema = schema;
			this.procedureName = procedureName;
			this.specificName = specificName;
			this.name = name;
			this.direction = direction;
			this.dataType = dataType;
			this.size = size;
			this.precision = precision;
			this.scale = scale;
			this.isNullable = isNullable;
			this.isReturnValue = isReturnValue;
			this.typeName = typeName;
			this.remarks = remarks;
			this.additionalInfo = addinfo;
		}
	}
}
