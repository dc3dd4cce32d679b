/*
 * Acts as a result set with one row and one column named id, whose value is the string "1". Next
 * returns true only on its first call after creation or after Absolute(-1), and Previous always
 * returns false. Column values come from that single row whatever the cursor position, and
 * out-of-range column indexes give null. IsDummyTable and IsDummyName defer to
 * SqlUtilities.IsDummyTable.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata {
	internal class DummyResultSet : EvdeFen.Sql.IResultSet {
		public static DummyResultSet Create() {
			return new DummyResultSet();
		}
		Object[] objs;
		EvdeFen.Sql.ColumnInfo[] colInfo;
		int pos = -1;
		private DummyResultSet() {
			this.objs = new Object[1];
			this.objs[0] = new object[] { "1" };
			this.colInfo = new ColumnInfo[1] { EvdeFen.Sql.MetaInfo.CreateFrom(0, "#dummy", "#dummy", "id", "id", new ColumnInfo("id", 16, 0)) };
		}
		public static bool IsDummyTable(EvdeFen.Sql.SqlTable table) {
			return IsDummyName(table.GetName());
		}
		public static bool IsDummyName(string name) {
			return EvdeFen.Sql.SqlUtilities.IsDummyTable(name);
		}
		public static EvdeFen.Sql.IResultSet CreateResultSet() {
			/* returns (1) */
			return DummyResultSet.Create();
		}
		
		#region IResultSet Members

		public bool Previous() {
			return false;
		}

		public bool Next() {
			// pos goes from -1 to 0 on the first call and keeps growing after that, so only that
			// call returns true.
			return ++pos == 0;
		}

		/// <summary>
		/// Only -1 is accepted; it rewinds so the single row can be read again.
		/// </summary>
		public bool Absolute(int row) {
			if (row == -1) {
				pos = -1;
				return true;
			}
			return false;
		}

		public void Close() {
		}

        public EvdeFen.Sql.ColumnInfo[] GetMetadata() {
            return this.colInfo;
        }

		public object GetValue(int columnIdx) {
			if (columnIdx < 0 || columnIdx >= GetColumnCount()) return null;
			return ((Object[])this.objs[0])[columnIdx];
		}

		public object GetValue(int columnIdx, int rowIdx) {
            if (columnIdx < 0 || columnIdx >= GetColumnCount()) return null;
			return ((Object[])this.objs[0])[columnIdx];
		}

        public int GetColumnCount() {
            return this.colInfo.Length;
        }

		public int GetRowsAffected() {
			return -1;
		}

		public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher w) {}
		#endregion
	}
}
