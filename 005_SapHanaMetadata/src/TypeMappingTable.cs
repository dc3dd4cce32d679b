/*
 * Maps HANA type names to type codes, alternate names and linked types through one flat array of
 * six-value rows. FindTypeMapping scans the rows in order and returns a new TypeMapping for the
 * first row that matches. It returns null when no row matches.
 */
namespace SapHana.Metadata
{
    internal sealed class TypeMappingTable
    {
        private static readonly int TYPE_NAME = 0;
        private static readonly int TYPE_CODE = 1;
        private static readonly int ALTERNATE_NAME = 2;
        private static readonly int LINKED_TYPE = 3;
        private static readonly int HAS_SIZE = 4;
        private static readonly int HAS_SCALE = 5;
        private static readonly int ROW_SIZE = 6;
        /// <summary>
        /// Each row holds name, code, alternate name, linked type, size flag and scale flag, in
        /// that order. Row order decides which row wins when several match. REAL and FLOAT both
        /// have code 6, so a lookup by code 6 returns REAL.
        /// </summary>
        private static readonly object[] mapping =
		{
				"VARCHAR", 9, "VARCHAR", 16, 1, 0,
				"NVARCHAR", 11, "VARCHAR", 16, 1, 0,
				"ALPHANUM", 55, "VARCHAR", 16, 1, 0,
				"BOOLEAN", 28, "BIT", 3, 0, 0,
				"TINYINT", 1, "SMALLINT", 2, 0, 0,
				"SMALLINT", 2, "SMALLINT", 10, 0, 0,
				"INTEGER", 3, "INTEGER", 11, 0, 0,
				"BIGINT", 4, "BIGINT", 12, 0, 0,
				"REAL", 6, "FLOAT", 15, 0, 0,
				"FLOAT", 6, "FLOAT", 15, 1, 0,
				"DOUBLE", 7, "DOUBLE", 8, 0, 0,
				"SMALLDECIMAL", 47, "DECIMAL", 7, 0, 0,
				"DECIMAL", 5, "DECIMAL", 7, 1, 1,
				"VARBINARY", 13, "BINARY", 1, 1, 0,
				"BLOB", 27, "BINARY", 1, 0, 0,
				"CLOB", 25, "BINARY", 1, 0, 0,
				"NCLOB", 26, "BINARY", 1, 0, 0,
				"TEXT", 51, "BINARY", 1, 0, 0,
				"SHORTTEXT", 52, "BINARY", 1, 1, 0,
				"BINTEXT", 53, "BINARY", 1, 0, 0,
				"TIME", 15, "TIME", 17, 0, 0,
				"DATE", 14, "DATE", 5, 0, 0,
				"SECONDDATE", 62, "DATE", 6, 0, 0,
				"TIMESTAMP", 16, "TIMESTAMP", 6, 0, 0,
				};
        /// <summary>
        /// A null argument matches any row, and names are compared with StringUtil.StringIsSame.
        /// Example: (null, null, "BINARY", null) returns VARBINARY, the first row whose alternate
        /// name is BINARY. Passing all nulls returns the VARCHAR row.
        /// </summary>
        public static TypeMapping FindTypeMapping(string typeName, int? typeCode, string linkedTypeName, int? linkedType)
        {
            for (int i = 0; i < mapping.Length; i += ROW_SIZE)
            {
                if ((typeName == null || StringUtil.StringIsSame((string)mapping[i + TYPE_NAME], typeName))
                    && (!typeCode.HasValue || typeCode.Value == (int)mapping[i + TYPE_CODE])
                    && (linkedTypeName == null || StringUtil.StringIsSame((string)mapping[i + ALTERNATE_NAME], linkedTypeName))
                    && (!linkedType.HasValue || linkedType.Value == (int)mapping[i + LINKED_TYPE]))
                {
                    return new TypeMapping((string)mapping[i + TYPE_NAME], (int)mapping[i + TYPE_CODE], (string)mapping[i + ALTERNATE_NAME], (int)mapping[i + LINKED_TYPE], (int)mapping[i + HAS_SIZE] == 1, (int)mapping[i + HAS_SCALE] == 1);
                }
            }
            return null;
        }

        public TypeMappingTable()
        {
        }
    }
}
