/*
 * Wraps rows read from the cache. Row movement, values, closing, rows affected and page watchers
 * all pass straight to the inner rows. Only the metadata and the column count come from the array
 * given at construction. The connection argument is not kept.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The rows read from the cache, reported under the columns and names of the query that asked for them.</summary>
	internal class CachedResultSet : IResultSet
	{
		private readonly IResultSet rows;
		private readonly ColumnInfo[] metadata;

		public CachedResultSet(ConnectionWrapper connection, IResultSet rows, ColumnInfo[] metadata)
		{
			this.rows = rows;
			this.metadata = metadata;
		}

		public bool Previous() { return rows.Previous(); }
		public bool Next() { return rows.Next(); }
		public bool Absolute(int row) { return rows.Absolute(row); }
		public void Close() { rows.Close(); }
		public ColumnInfo[] GetMetadata() { return metadata; }
		/// <summary>
		/// The column index is passed unchanged to the inner rows, so position i of the metadata
		/// describes column i of those rows.
		/// </summary>
		public object GetValue(int column) { return rows.GetValue(column); }
		public object GetValue(int column, int dataType) { return rows.GetValue(column, dataType); }
		public int GetColumnCount() { return metadata.Length; }
		public int GetRowsAffected() { return rows.GetRowsAffected(); }
		public void AddNextPageWatcher(INextPageWatcher watcher) { rows.AddNextPageWatcher(watcher); }
	}
}
