using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The columns of a schema before a transform, and the columns to use after it (the same ones until a listener replaces them).</summary>
	internal class TransformEventArgs
	{
		public TransformEventArgs(ColumnInfo[] columns)
		{
			this.Columns = columns;
			this.TransformedColumns = columns;
		}

		public ColumnInfo[] Columns { get; }

		public ColumnInfo[] TransformedColumns { get; set; }
	}
}
