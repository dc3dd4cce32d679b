// Stand-in for outside engine code (EvdeFen.Sql): the cursor contract every result set of the
// project implements. Interface only; the implementations are the project's own.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	/// <summary>A forward cursor over rows; GetValue reads a column of the current row.</summary>
	internal interface IResultSet
	{
		bool Previous();
		bool Next();
		bool Absolute(int row);
		void Close();
		ColumnInfo[] GetMetadata();
		object GetValue(int column);
		object GetValue(int column, int dataType);
		int GetColumnCount();
		int GetRowsAffected();
		void AddNextPageWatcher(INextPageWatcher watcher);
	}
}
