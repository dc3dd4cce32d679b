using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The columns of the source a locally built result reads from.</summary>
	internal class MetadataAdapter
	{
		private readonly ColumnInfo[] columns;

		public MetadataAdapter(ColumnInfo[] columns)
		{
			this.columns = columns ?? new ColumnInfo[0];
		}
	}
}
