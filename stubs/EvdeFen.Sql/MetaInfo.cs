// Stand-in for outside engine code (EvdeFen.Sql): the description of one column of a query result,
// with the table alias and column alias the query gave it.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class MetaInfo : ColumnInfo
	{
		private readonly string tableAlias;
		private readonly string columnAlias;

		public MetaInfo(int ordinal, string catalog, string schema, string table, string tableAlias, string name, string alias, int dataType, int typeFlags, int size, int precision, int scale, bool caseSensitive, bool readOnly, bool writeOnly, bool isNullable, bool isReadOnly, bool isKey, bool isAutoIncrement, string description, string defaultValue, IList<string> addinfo)
			: base(ordinal, catalog, schema, table, name, dataType, typeFlags, size, precision, scale, caseSensitive, readOnly, writeOnly, isNullable, isReadOnly, isKey, isAutoIncrement, description, defaultValue, addinfo)
		{
			this.tableAlias = tableAlias;
			this.columnAlias = alias;
		}

		public override string GetTableAlias()
		{
			return this.tableAlias ?? GetTableName();
		}

		public override string GetColumnAlias()
		{
			return this.columnAlias ?? GetColumnName();
		}

		/// <summary>A result column taken from a column description, under the given table and names.</summary>
		public static MetaInfo CreateFrom(int ordinal, string table, string tableAlias, string name, string alias, ColumnInfo source)
		{
			return new MetaInfo(ordinal, source.GetCatalogName(), source.GetSchemaName(), table, tableAlias, name, alias, source.GetDataType(), source.GetTypeFlags(), source.GetColumnSize(), source.GetPrecision(), source.GetScale(), source.GetIsCaseSensitive(), source.GetIsReadOnly(), source.GetIsWriteOnly(), source.GetIsNullable(), source.GetIsReadOnly(), source.GetIsKey(), source.GetIsAutoIncrement(), source.GetDescription(), source.GetDefaultValue(), source.GetAdditionalInfo());
		}
	}
}
