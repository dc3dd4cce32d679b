namespace SapHana.Metadata
{
	/// <summary>A column as written in CREATE or ALTER TABLE: name, type name, size and scale as written, default, flags.</summary>
	internal class SqlColumnDefinition
	{
		public SqlColumnDefinition(string columnName, string dataType, string columnSize, string scale, string defaultValue, bool isKey, bool isNullable, bool isUnique)
		{
			this.ColumnName = columnName;
			this.DataType = dataType;
			this.ColumnSize = columnSize;
			this.Scale = scale;
			this.DefaultValue = defaultValue;
			this.IsKey = isKey;
			this.IsNullable = isNullable;
			this.IsUnique = isUnique;
		}

		public string ColumnName { get; }
		public string DataType { get; }
		public string ColumnSize { get; }
		public string Scale { get; }
		public string DefaultValue { get; }
		public bool IsKey { get; }
		public bool IsNullable { get; }
		public bool IsUnique { get; }
	}
}
