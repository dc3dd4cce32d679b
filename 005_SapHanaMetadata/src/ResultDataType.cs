namespace SapHana.Metadata
{
	/// <summary>The data type code and dimensions of a formula result.</summary>
	internal sealed class ResultDataType
	{
		public readonly int DataType;
		public readonly int ColumnSize;
		public readonly int Precision;
		public readonly int Scale;

		public ResultDataType(int dataType, int columnSize, int precision, int scale)
		{
			this.DataType = dataType;
			this.ColumnSize = columnSize;
			this.Precision = precision;
			this.Scale = scale;
		}
	}
}
