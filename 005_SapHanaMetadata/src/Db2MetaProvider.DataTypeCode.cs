namespace SapHana.Metadata
{
	internal partial class Db2MetaProvider
	{
		/// <summary>The DB2 .NET provider's type codes (its DB2Type values, 0 for an invalid type) that MapProviderType reads from a schema table.</summary>
		private enum DataTypeCode
		{
			UNKNOWN_TYPE = 0,
			SMALLINT = 1,
			INTEGER = 2,
			BIGINT = 3,
			REAL = 4,
			DOUBLE = 5,
			FLOAT = 6,
			DECIMAL = 7,
			NUMERIC = 8,
			DATE = 9,
			TIME = 10,
			TIMESTAMP = 11,
			CHAR = 12,
			VARCHAR = 13,
			LONGVARCHAR = 14,
			BINARY = 15,
			VARBINARY = 16,
			LONGVARBINARY = 17,
			GRAPHIC = 18,
			VARGRAPHIC = 19,
			LONGVARGRAPHIC = 20,
			CLOB = 21,
			BLOB = 22,
			DBCLOB = 23,
			DATALINK = 24,
			ROWID = 25,
			XML = 26,
			REAL370 = 27,
			DECIMAL_FLOAT = 28
		}
	}
}
