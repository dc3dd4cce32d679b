// Stand-in for outside engine code (EvdeFen.Sql): the description of one column of a table or a
// result, holding what the project code gives it.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Ordinal, names, data type code, size, precision and scale of a column, its flags and extra
	/// name/value pairs (e.g. "SystemDataType", native type name). A plain column has no aliases,
	/// so the alias getters return the names.
	/// </summary>
	internal class ColumnInfo
	{
		private readonly int ordinal;
		private readonly string catalog;
		private readonly string schema;
		private readonly string table;
		private readonly string name;
		private readonly int dataType;
		private readonly int typeFlags;
		private readonly int columnSize;
		private readonly int columnPrecision;
		private readonly int columnScale;
		private readonly bool caseSensitive;
		private readonly bool readOnlyFlag;
		private readonly bool writeOnly;
		private readonly bool nullable;
		private readonly bool isReadOnlyColumn;
		private readonly bool key;
		private readonly bool autoIncrement;
		private readonly string description;
		private readonly string defaultValue;
		private readonly IList<string> additionalInfo;

		/// <summary>A bare nullable column: name, data type and size, with the size as precision.</summary>
		public ColumnInfo(string name, int dataType, int size)
			: this(0, null, null, null, name, dataType, 0, size, size, 0, false, false, false, true, false, false, false, null, null, null)
		{
		}

		public ColumnInfo(int position, string catalog, string schema, string table, string name, int type, int typeFlags, int size, int displaySize, int precision, bool caseSensitive, bool readOnly, bool writeOnly, bool isNullable, bool isReadOnly, bool isKey, bool isAutoIncrement, string description, string defaultValue, IList<string> addinfo)
		{
			this.ordinal = position;
			this.catalog = catalog;
			this.schema = schema;
			this.table = table;
			this.name = name;
			this.dataType = type;
			this.typeFlags = typeFlags;
			this.columnSize = size;
			this.columnPrecision = displaySize;
			this.columnScale = precision;
			this.caseSensitive = caseSensitive;
			this.readOnlyFlag = readOnly;
			this.writeOnly = writeOnly;
			this.nullable = isNullable;
			this.isReadOnlyColumn = isReadOnly;
			this.key = isKey;
			this.autoIncrement = isAutoIncrement;
			this.description = description;
			this.defaultValue = defaultValue;
			this.additionalInfo = addinfo;
		}

		public int GetOrdinal() { return this.ordinal; }
		public string GetCatalogName() { return this.catalog; }
		public string GetSchemaName() { return this.schema; }
		public string GetTableName() { return this.table; }
		public virtual string GetTableAlias() { return this.table; }
		public string GetColumnName() { return this.name; }
		public virtual string GetColumnAlias() { return this.name; }
		public int GetDataType() { return this.dataType; }
		public int GetTypeFlags() { return this.typeFlags; }
		public int GetColumnSize() { return this.columnSize; }
		public int GetPrecision() { return this.columnPrecision; }
		public int GetScale() { return this.columnScale; }
		public bool GetIsCaseSensitive() { return this.caseSensitive; }
		public bool GetIsNullable() { return this.nullable; }
		public bool GetIsReadOnly() { return this.readOnlyFlag || this.isReadOnlyColumn; }
		public bool GetIsWriteOnly() { return this.writeOnly; }
		public bool GetIsKey() { return this.key; }
		public bool GetIsAutoIncrement() { return this.autoIncrement; }
		public string GetDescription() { return this.description; }
		public string GetDefaultValue() { return this.defaultValue; }
		public IList<string> GetAdditionalInfo() { return this.additionalInfo; }
	}
}
