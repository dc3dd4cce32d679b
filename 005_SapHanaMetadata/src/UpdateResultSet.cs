/*
 * Every cursor move (Previous, Next, Absolute) returns false and the metadata is an empty array,
 * so a caller's read loop ends before it reaches GetValue, which throws in both overloads; Close
 * and AddNextPageWatcher do nothing.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The result of statements that return no rows, only the count of rows they changed.</summary>
	internal class UpdateResultSet : IResultSet
	{
		private readonly int rowsAffected;

		public UpdateResultSet(int rowsAffected)
		{
			this.rowsAffected = rowsAffected;
		}

		public bool Previous() { return false; }
		public bool Next() { return false; }
		public bool Absolute(int row) { return false; }
		public void Close() { }
		public ColumnInfo[] GetMetadata() { return new ColumnInfo[0]; }
		public object GetValue(int column) { throw new System.InvalidOperationException("An update result has no rows."); }
		public object GetValue(int column, int dataType) { throw new System.InvalidOperationException("An update result has no rows."); }
		public int GetColumnCount() { return 0; }
		/// <summary>
		/// Returns the count passed to the constructor, unchanged.
		/// </summary>
		public int GetRowsAffected() { return rowsAffected; }
		public void AddNextPageWatcher(INextPageWatcher watcher) { }
	}
}
