namespace SapHana.Metadata
{
	/// <summary>A value read for one column by a ColumnConverter.</summary>
	internal sealed class ColumnValue
	{
		public readonly object Value;

		public ColumnValue(object value)
		{
			this.Value = value;
		}
	}
}
