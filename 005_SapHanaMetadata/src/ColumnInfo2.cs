namespace SapHana.Metadata
{
	/// <summary>
	/// The server's description of one result column, as a field-descriptors part reads it: the
	/// wire type code, length (columnKind), precision and scale, the nullable flag and the names.
	/// </summary>
	internal class ColumnInfo2
	{
		public int typeId;
		public int columnKind;
		public int precision;
		public int scale;
		public bool isNullable;
		public string schemaName;
		public string tableName;
		public string columnName;
		public string aliasName;
	}
}
