/*
 * Runs a list of query statements as a chain of slices and presents their rows as one forward-only
 * result set. The constructor packs statements into ResultSlice objects linked through next, and
 * can execute the first statement early to get metadata. Absolute(-1) loads the first slice, and
 * Next walks its buffered rows, then clears it and loads the following slice, passing key flags
 * and metadata along. Each slice runs its statements one after another or on one thread per
 * statement, and feeds every row through the shared SliceRowCollector, which may drop rows when
 * key columns are known. PendingSliceResultSet chains further SlicedResultSets built from pending
 * slices fetched from the QuerySlicer.
 */
using System;
using EvdeFen.Sql;
using System.Collections.Generic;

namespace SapHana.Metadata {
	internal sealed class SlicedResultSet : EvdeFen.Sql.IResultSet {
		private ResultSlice firstRi;
		private ResultSlice thisRi;
		/// <summary>
		/// When true and list pushdown is off, slices execute through the connection's
		/// ExecuteWithEvaluation instead of ExecutePushed on the data access object.
		/// </summary>
		public static bool UseLegacyExecution = false;
		/// <summary>
		/// Length of one wait unit in milliseconds; TakeWorker waits one unit at a time while no
		/// worker has finished.
		/// </summary>
		public static int WaitUnitMillis = 1000;
		private EvdeFen.Sql.ColumnInfo[] metadata;
        /// <summary>
        /// Row collector shared by every slice of this result set; Close clears it.
        /// </summary>
        private SliceRowCollector ctx;

		/// <summary>
		/// The first slice that accepts a statement holds exactly one statement. Once firstRi is
		/// set, ri equals firstRi, so the next statement always starts a new linked slice, and
		/// later slices take statements until TryAddStatement refuses. With maxStatements 10, 25
		/// statements and earlyMeta false, the chain is [s0], [s1..s10], [s11..s20], [s21..s24].
		/// </summary>
		public SlicedResultSet(ItemList3<EvdeFen.Sql.SqlQueryStatement> statements, EvdeFen.Sql.IDataAccess da, DataAccessBase connObj, int maxRows, QuerySlicer parent, bool listPush, bool earlyMeta) {
			this.ctx = new SliceRowCollector(parent.jb());

			this.firstRi = null;
			// Only this first slice is built with earlyMetadata true, so only it detects key
			// columns; later slices receive the flags through PropagateToNext.
			ResultSlice ri = new ResultSlice(da, connObj, maxRows, parent, listPush, true);
			using (CollectionEnumerator<SqlQueryStatement> itr = statements.i()) {
				while (itr.MoveNext()) {
					SqlQueryStatement prevSliceParser = itr.get_Current();
					if (ri != this.firstRi && ri.TryAddStatement(prevSliceParser)) {
						if (this.firstRi == null) {
							if (earlyMeta) {
								// Executes the statement at once; the open result stays in the
								// slice and FetchRows reads it later instead of running the
								// statement again.
								this.metadata = ri.InitializeMetadata();
								if (this.metadata != null) {
									this.firstRi = ri; //first RS appended
								} else {
									// The first statement gave no result, so a new slice replaces
									// this one and the next statement is tried as the first.
									ri = new ResultSlice(da, connObj, maxRows, parent, listPush, false);
								}
							} else {
								//this.metadata must be null here
								this.firstRi = ri; //first RS appended
							}
						}
					} else {
						ri = ri.LinkNext(new ResultSlice(da, connObj, maxRows, parent, listPush, false));
						ri.TryAddStatement(prevSliceParser);
					}
				}
			}
		}
		public bool Previous() {
			return false;
		}
		/// <summary>
		/// Returns false until Absolute(-1) has set a current slice. When the current slice runs
		/// out of buffered rows, the next one is loaded and read, so slices without rows are
		/// skipped.
		/// </summary>
		public bool Next() {
			while (thisRi != null) {
				if (thisRi.MoveNextRow()) return true;
				if (!AdvanceSlice()) return false;
			}		
			return false;
		}
		/// <summary>
		/// Only -1 is supported: it restarts at the first slice and fetches its rows; any other row
		/// returns false.
		/// </summary>
		public bool Absolute(int row) {
			return row == -1 && StartFirstSlice();
		}
		/// <summary>
		/// Clears the shared collector, then closes any unread initial result and drops the
		/// buffered rows of every slice.
		/// </summary>
		public void Close() {
			this.ctx.Clear();
			for (ResultSlice it = this.firstRi; it != null; it = it.GetNext()) {
				it.ReleaseRows();
			}
		}
		public EvdeFen.Sql.ColumnInfo[] GetMetadata() {
			return this.metadata;
		}
		/// <summary>
		/// Needs a current slice; before Absolute(-1), thisRi is null.
		/// </summary>
		public object GetValue(int columnIdx) {
			return this.thisRi.GetRowValue(columnIdx);
		}
		public object GetValue(int columnIdx, int rowIdx) {
			return this.thisRi.GetRowValueAt(columnIdx, rowIdx);
		}
		public int GetColumnCount() {
			if(this.metadata!=null) return this.metadata.Length;
			return 0;
		}
		/// <summary>
		/// The loop overwrites rAff on each slice, so the result is the buffered row count of the
		/// last slice in the chain; slices already cleared by AdvanceSlice count zero.
		/// </summary>
		public int GetRowsAffected() {
			int rAff = 0;
			for (ResultSlice it = this.firstRi; it != null; it = it.GetNext()) {
				rAff = it.CountRows();
			}
			return rAff;
		}
		/// <summary>
		/// Each slice attaches the watcher to every result it reads in CollectRows.
		/// </summary>
		public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher w) {
			for (ResultSlice it = firstRi; it != null; it = it.GetNext()) {
				it.SetPageWatcher(w);
			}
		}
		
        public bool StartFirstSlice()
        {
			this.thisRi = this.firstRi;
			return this.firstRi != null && this.firstRi.LoadRows(this.ctx);
        }

        /// <summary>
        /// Needs a current slice. Its rows are dropped before moving on, so earlier rows can only
        /// be read again after Absolute(-1) reloads from the first slice.
        /// </summary>
        public bool AdvanceSlice()
        {
			this.thisRi.ClearRows();
			this.thisRi = this.thisRi.PropagateToNext();
			return this.thisRi != null && this.thisRi.LoadRows(this.ctx);
        }

        /// <summary>
        /// One link in the chain: a batch of statements, the rows they produced once fetched, and a
        /// cursor over those rows.
        /// </summary>
        private sealed class ResultSlice
        {
            /// <summary>
            /// Set by FetchRows when a fetch buffered no rows, so a later fetch with no open
            /// initial result returns without querying.
            /// </summary>
            private bool exhausted;
            /// <summary>
            /// One entry per result column, 1 for key columns; null means rows are not grouped by
            /// key.
            /// </summary>
            private int[] keyFlags;
            private bool detectKeys;
            /// <summary>
            /// Result that InitializeMetadata opened for statement 0; FetchRows or ReleaseRows
            /// closes it.
            /// </summary>
            private EvdeFen.Sql.IResultSet initialResult;
            private DataAccessBase mainConnObj;
            private EvdeFen.Sql.IDataAccess dataAccess;
            private int maxRowLim;
            private QuerySlicer parent;
            private EvdeFen.Sql.ColumnInfo[] metadata;
            private SlicedResultSet.ResultSlice next;
            private EvdeFen.Sql.INextPageWatcher pageWatcher;
            private bool listPush;
            private bool rowCountCheck;
            private bool mtQuery;
            private ItemList3<EvdeFen.Sql.SqlQueryStatement> statements = new ItemList3<EvdeFen.Sql.SqlQueryStatement>();
            private ItemList3<IArgumentList> results = new ItemList3<IArgumentList>(); //buffers all the results from this query parser
            /// <summary>
            /// Index of the current row in results; -1 before the first MoveNextRow.
            /// </summary>
            private int thisRowIdx = -1;
            /// <summary>
            /// Statement limit per slice; the ExecutionPolicy may replace the default 10, and a
            /// value of 0 or less removes the limit.
            /// </summary>
            private int maxStatements = 10;

			public ResultSlice(EvdeFen.Sql.IDataAccess da, DataAccessBase connObj, int maxRows, QuerySlicer myParent, bool listPushdown, bool earlyMetadata) {
				mainConnObj = connObj;
				dataAccess = da;
				maxRowLim = maxRows;
				parent = myParent;
				listPush = listPushdown;
				detectKeys = earlyMetadata;
				
                ExecutionPolicy cs = mainConnObj.GetPageSettings();
                if(cs != null)
                {
                    mtQuery = cs.e();
                    maxStatements = cs.H();
                }
                
				// Read through jT with key "ThrowsKeyNotFound" and default false; when false,
				// ExecuteSlice turns a failure that StringUtil.LH matches to ServiceException into
				// a null result.
				rowCountCheck = mainConnObj.GetConnection().jT("ThrowsKeyNotFound", false);
				next = null;
			}
			/// <summary>
			/// Runs once, and only on a slice built with earlyMetadata. It flags each key column of
			/// the result, then counts the key columns of the tables in the join chain that have no
			/// join, and keeps the flags only when both counts agree. For example, two key columns
			/// in the result against two in the table keep the flags, while two against three clear
			/// them, so rows are fully united.
			/// </summary>
			private void DetectKeyColumns(EvdeFen.Sql.SqlQueryStatement qs, EvdeFen.Sql.ColumnInfo[] cols) {
				if (!detectKeys) return;
				this.keyFlags = new int[cols.Length];
				int keysLen = 0;
				for (int it = 0; it < cols.Length; it++) {
					if (cols[it].GetIsKey()) {
						this.keyFlags[it] = 1;
						keysLen++;
					}
				}
				if (keysLen > 0) {
					int keyColCount = 0;
					SqlTable table = qs.GetTable();
					ConnectionWrapper cinfo = this.mainConnObj.GetConnection();
					// Tables that have a join are skipped, and the loop moves to the joined table
					// until the chain ends.
					for (; table != null; table = (table.HasJoin() ? table.GetJoin().GetTable() : null)) {
						if(!table.HasJoin()) {
							ColumnInfo [] its = cinfo.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
							foreach (ColumnInfo it in its) {
								if (it.GetIsKey()) {
									keyColCount++;
								}
							}
						}
					}
					if(keysLen != keyColCount) {
						this.keyFlags = null;
					}
				} else {
					this.keyFlags = null;
				}
				this.detectKeys = false;
			}
			/// <summary>
			/// Builds a prepared statement from the given statement and runs it by list pushdown,
			/// by the legacy evaluation path, or through ExecutePushed. A null return means a
			/// matched failure was swallowed, and callers treat it as a statement with no rows.
			/// </summary>
			private EvdeFen.Sql.IResultSet ExecuteSlice(EvdeFen.Sql.SqlQueryStatement sqlParser, int sliceIdx) {
                PreparedStatement dataStatement = this.mainConnObj.CreateStatementWrapper((this.parent.jb()).ca(), new SqlParser(sqlParser), null, this.parent.jb().cc());
				EvdeFen.Sql.IResultSet queryResult;
				try {
					if (this.listPush) {
						queryResult = this.mainConnObj.ExecuteQuery(dataStatement, dataStatement.GetQueryParameters(), this.maxRowLim);
					} else {
						if(UseLegacyExecution) {
							queryResult = this.mainConnObj.ExecuteWithEvaluation(dataStatement, this.maxRowLim, false);
						} else {
							queryResult = ExecutePushed(dataStatement, sliceIdx);
						}
					}
				} catch(EvaluationException ex) {
					if(StringUtil.LH(ex, typeof(ServiceException)) && !this.rowCountCheck) {
						return null;
					}
					throw;
				}

				return queryResult;
			}
            /// <summary>
            /// Accepts a null result. The first non-null result fixes the metadata and triggers key
            /// detection. With key flags the collector may return null for a row, which is then
            /// skipped; without them every row is buffered. The result is closed in every case,
            /// failure included.
            /// </summary>
            private void CollectRows(EvdeFen.Sql.SqlQueryStatement qs, EvdeFen.Sql.IResultSet qr, SliceRowCollector context)
            {
				try {
				if (qr == null) {
					return;
				}
				qr.AddNextPageWatcher(this.pageWatcher);
				if (metadata == null) {
					metadata = qr.GetMetadata();
					DetectKeyColumns(qs, metadata);
					if (QueryExecutionModel.TracingEnabled) {
						if (keyFlags != null) {
							TextBuilder sb = new TextBuilder();
							for (int i = 0; i < metadata.Length; i++) {
								if (metadata[i].GetIsKey()) {
									if (sb.R() > 0) sb.acM("|");
									sb.acM(metadata[i].GetColumnName());
								}
							}
							System.Console.Out.WriteLine("*** Sliced result set will be grouped by key value: " + sb + " ***");
						} else {
							System.Console.Out.WriteLine("*** Sliced result set will be fully united [unknown key value to group by] ***");
						}
					}
				}

				while (qr.Next()) {
					IArgumentList row;
					if (keyFlags != null) {
						row = context.u(qr, keyFlags);
						if(row == null) continue;
					} else {
						row = context.u(qr);
					}
					results.Add(row);
				}
				}finally {
					if (qr != null) qr.Close();
				}
			}
			/// <summary>
			/// Runs the statements in order on the calling thread, so rows keep statement order.
			/// </summary>
			private void LoadSequentially(SliceRowCollector context) {
				for (int i = 0; i < this.statements.Sl(); i++) {
					SqlQueryStatement si = this.statements.Mr(i);
					CollectRows(si, ExecuteSlice(si, i), context);
				}
			}
			/// <summary>
			/// Starts one thread per statement and collects results in the order the threads
			/// finish, so rows follow completion order, not statement order. Errors from workers or
			/// from collecting are gathered while every worker is drained, then thrown once as a
			/// single exception with one message per line.
			/// </summary>
			private void LoadConcurrently(SliceRowCollector context) {
                ResultSlice.WorkerQueue ats = new ResultSlice.WorkerQueue();
				for (int i = 0; i < this.statements.Sl(); i++) {
                    ats.StartWorker(new ResultSlice.SliceWorker(i, this.statements.Mr(i), this));
				}
				ItemList3<System.Exception> globalEx = null;
				while (true) {
					try {
						SliceWorker threadI = ats.TakeWorker();
						if (threadI == null) break;
                        if(threadI.GetError() != null) throw threadI.GetError();
						CollectRows(threadI.GetStatement2(), threadI.GetResult(), context);
					} catch (System.Exception ex) {
						if (globalEx == null) {
							globalEx = new ItemList3<System.Exception>();
						}
						globalEx.Add(ex);
					}
				}
				if (globalEx != null) {
					TextBuilder str = new TextBuilder();
					using (CollectionEnumerator<Exception> itr = globalEx.i()) {
						while (itr.MoveNext()) {
							Exception ex = itr.get_Current();
							string msg = ex.Message;
							str.acM(msg == null ? ex.ToString() : msg).acM("\n");
						}
					}
					throw new System.Exception(str.ToString());
				}
			}
			/// <summary>
			/// With no open initial result, a slice that already holds rows or found none last time
			/// is not queried again. An open initial result belongs to statement 0 and is read
			/// instead of running the statement again, then closed and dropped.
			/// </summary>
			private void FetchRows(SliceRowCollector context) {
				if (initialResult == null) {
					if (results.Sl() > 0 || exhausted) {
						//we're at the final: just reporting the number of results pushed; no need for querying the data
						return;
					}
				}
				if (QueryExecutionModel.TracingEnabled) QueryExecutionModel.TraceMessage("*** Slicing a bunch of queries " + (mtQuery ? "asynchronously" : "synchronously") + " ***");
				if (initialResult != null) {
					try {
						CollectRows(statements.Mr(0), initialResult, context);
					} finally {
						initialResult.Close();
						initialResult = null;
					}
				} else {
					if (mtQuery) {
						LoadConcurrently(context);
					} else {
						LoadSequentially(context);
					}
				}
				// Marks the slice as exhausted when this fetch buffered no rows.
				exhausted = (results.Sl() == 0);
			}
			private EvdeFen.Sql.IResultSet ExecutePushed(PreparedStatement query, int ix) {
				if (QueryExecutionModel.TracingEnabled) QueryExecutionModel.TraceMessage("*** Pushed query slice (" + ix + ") *** " + query.GetQuery().GetQuery().GetStatement());
				QueryExecutionModel.TraceParameters(query.GetQueryParameters(), "Pushed parameters: ");
				return dataAccess.ExecuteQuery(query, query.GetQueryParameters(), maxRowLim);
			}
			public EvdeFen.Sql.ColumnInfo[] InitializeMetadata() {
				if (QueryExecutionModel.TracingEnabled) QueryExecutionModel.TraceMessage("*** Initialize metadata for the slices ***");
				initialResult = ExecuteSlice(statements.Mr(0), 0);
				return initialResult != null ? initialResult.GetMetadata() : null;
			}
			public void ClearRows() {
				results.Clear();
			}
			public SlicedResultSet.ResultSlice LinkNext(SlicedResultSet.ResultSlice ri) {
				this.next = ri;
				return next;
			}
			public SlicedResultSet.ResultSlice GetNext() {
				return next;
			}
			public bool TryAddStatement(SqlQueryStatement sqlParser) {
				if (maxStatements <= 0 || statements.Sl() < maxStatements) {
					this.statements.Add(sqlParser);
					return true;
				}
				return false;
			}
			/// <summary>
			/// Always returns true, even when no rows were fetched; Next then finds no row and
			/// moves on.
			/// </summary>
			public bool LoadRows(SliceRowCollector ctx) {
				this.FetchRows(ctx);
				thisRowIdx = -1;
				return true;
			}
			public bool MoveNextRow() {
				if (this.thisRowIdx + 1 < results.Sl()) {
                    thisRowIdx++;
					return true;
				}
				return false;
			}
			public void ReleaseRows() {
				if (initialResult != null) {
					initialResult.Close();
					initialResult = null;
				}
				ClearRows();
			}
			public void SetPageWatcher(EvdeFen.Sql.INextPageWatcher w) {
				this.pageWatcher = w;
			}
			/// <summary>
			/// Reads from the row chosen by MoveNextRow.
			/// </summary>
			public object GetRowValue(int columnIdx) {
				if (thisRowIdx < results.Sl()) {
					return results.Mr(thisRowIdx).Mr(columnIdx).GetValue();
				}
				return null;
			}
			public object GetRowValueAt(int columnIdx, int rowIndex) {
				//the last part of the parameter is already being ignore before
				return GetRowValue(columnIdx);
			}
			public int CountRows() {
				return results.Sl();
			}
			/// <summary>
			/// Hands key flags and metadata to the next slice, so it groups rows the same way and
			/// CollectRows does not run key detection for it again.
			/// </summary>
			public ResultSlice PropagateToNext() {
				if (this.next != null) {
					this.next.keyFlags = this.keyFlags;
					this.next.metadata = this.metadata;
				}
				return this.next;
			}
			/// <summary>
			/// Executes one statement on its own thread and records either the result or the
			/// exception. It returns itself to the queue in both cases, so TakeWorker receives
			/// every started worker.
			/// </summary>
			private sealed class SliceWorker {
				private int i;
				private EvdeFen.Sql.SqlQueryStatement statement;
				private EvdeFen.Sql.IResultSet queryResult;
				private System.Exception globalEx;
				private SlicedResultSet.ResultSlice this_RS;
				private WorkerQueue queue;
				public SliceWorker(int i, EvdeFen.Sql.SqlQueryStatement statement, ResultSlice this_RS) //runs in the main thread
				{
					this.i = i;
					this.statement = statement;
					this.this_RS = this_RS;
				}
				public void Run() {
					try {
						this.queryResult = this_RS.ExecuteSlice(statement, i);
					} catch (System.Exception ex) {
						globalEx = ex;
					}
					queue.ReturnWorker(this);
				}
				public System.Exception GetError() { return globalEx; }
				public EvdeFen.Sql.SqlQueryStatement GetStatement2() { return statement; }
				public EvdeFen.Sql.IResultSet GetResult() { return queryResult; }
				public void AttachQueue(ResultSlice.WorkerQueue queue) { this.queue = queue; }
			}
			/// <summary>
			/// pending counts started workers not yet taken, and ready holds finished ones; all
			/// access goes through syncRoot.
			/// </summary>
			private sealed class WorkerQueue {
                private object syncRoot = new object();
				private Queue<SliceWorker> ready = new Queue<SliceWorker>();
				private int pending;
				public WorkerQueue() {
					
				}
				public void StartWorker(SliceWorker ht) //append the thread to the pool of threads
				{
					ht.AttachQueue(this);
					System.Threading.Thread thr = new System.Threading.Thread(ht.Run);
					// Counted before the thread starts, so TakeWorker never sees zero pending
					// while this worker still runs.
					lock (this.syncRoot) { pending++; }
					thr.Start();
				}
				private static void WaitOn(object o, int units) {
					int timeout = units * SlicedResultSet.WaitUnitMillis;
					System.Threading.Monitor.Wait(o, timeout);				
				}
				private static void PulseOne(object o)
				{
					System.Threading.Monitor.Pulse(o);
				}
				/// <summary>
				/// Returns null once every started worker has been taken. Otherwise it waits one
				/// wait unit at a time, with the lock released during each wait, until a finished
				/// worker is queued; pending drops by one for each call that gets past the first
				/// check.
				/// </summary>
				public SliceWorker TakeWorker() {
					lock (this.syncRoot) {
						if (this.pending <= 0) return null;
						try {
							while (this.ready.Count == 0) {
								//block the shared data and wait for the data to be ready
								ResultSlice.WorkerQueue.WaitOn(this.syncRoot, 1);
							}
							return this.ready.Dequeue();
						}
						finally {
							this.pending--;
						}
					}
				}
				/// <summary>
				/// Called on the worker thread; the pulse wakes a waiting TakeWorker.
				/// </summary>
				public void ReturnWorker(SliceWorker htud) //append data to the shared queue from within a slice
				{
					lock (this.syncRoot) {
						this.ready.Enqueue(htud);
						ResultSlice.WorkerQueue.PulseOne(this.syncRoot);
					}
				}
			}
		}
    }
	/// <summary>
	/// Reads one SlicedResultSet at a time and, when it runs out, asks the QuerySlicer for pending
	/// slices and builds the next one.
	/// </summary>
	internal sealed class PendingSliceResultSet : EvdeFen.Sql.IResultSet
    {
		private EvdeFen.Sql.IResultSet current;
		private QuerySlicer caller;
		private bool pendingFlag;
		private EvdeFen.Sql.SqlTable table;
		private EvdeFen.Sql.IDataAccess dataAccess;
		private DataAccessBase connObj;
		private int maxRows;
		private bool listPush;
		private EvdeFen.Sql.ColumnInfo[] metadata;
		private EvdeFen.Sql.INextPageWatcher pageWatcher;
		/// <summary>
		/// Composes with early metadata and, while that gives no metadata, tries the next batch of
		/// pending slices. Metadata comes from the first successful set only and stays fixed for
		/// later sets. current is not positioned here, so Absolute(-1) must be called before Next
		/// returns rows.
		/// </summary>
		public PendingSliceResultSet(QuerySlicer callerObj, EvdeFen.Sql.SqlParser[] slices, EvdeFen.Sql.SqlTable sliceTable, bool flag, EvdeFen.Sql.IDataAccess da, DataAccessBase connection, int maxRowCount, bool listPushdown) {
			caller = callerObj;
			pendingFlag = flag;
			table = sliceTable;
			dataAccess = da;
			connObj = connection;
			maxRows = maxRowCount;
			listPush = listPushdown;
			while (slices != null && !this.Compose(slices, true)) {
				slices = this.NextPendingSlices();
			}
			if (current != null) {
				metadata = current.GetMetadata();
			}
			else {
				metadata = null;
			}
		}
		/// <summary>
		/// Collects the select of each slice through a DistinctSliceQueryCollector and builds a
		/// SlicedResultSet from the collected statements. With earlyMeta, a set that got no
		/// metadata is discarded and false is returned.
		/// </summary>
		private bool Compose(EvdeFen.Sql.SqlParser[] so, bool earlyMeta) {
			SliceQueryCollector qk = new DistinctSliceQueryCollector();
			if (QueryExecutionModel.TracingEnabled) QueryExecutionModel.TraceMessage("*** Executing h-sliced queries! Composing united result set with ");
			for (int i = 0; i < so.Length; i++) {
				SqlParser si = so[i];
				if (QueryExecutionModel.TracingEnabled) System.Console.Out.WriteLine("\t\tslice (" + i + ") >>> " + si.GetStatement());
				qk.O(si.GetSelect());
			}
			SlicedResultSet ri = new SlicedResultSet(qk.q(), dataAccess, connObj, maxRows, caller, listPush, earlyMeta);
			current = (earlyMeta && ri.GetMetadata() == null) ? null : ri;

			return current != null;
		}
		/// <summary>
		/// Returns null when caller.jb().ck() is false or when no slices are pending.
		/// </summary>
		private EvdeFen.Sql.SqlParser[] NextPendingSlices() {
			if (!caller.jb().ck()) return null;

			if (QueryExecutionModel.TracingEnabled) QueryExecutionModel.TraceMessage("*** Pending slices ***");
			EvdeFen.Sql.SqlParser[] slices = caller.r(pendingFlag, true, table).jT();
			if (slices == null || slices.Length == 0) {
				return null;
			}
			return slices;
		}

		public bool Previous() {
			return false;
		}

		/// <summary>
		/// When current runs out it is closed and replaced by a set composed from the next pending
		/// slices, which is positioned with Absolute(-1) and given the stored page watcher; the
		/// recursive call then reads from it. Recursion ends when a row is found or no further
		/// slices exist.
		/// </summary>
		public bool Next() {
			if (current != null) {
				if (current.Next()) return true;
				/* move to the next *possible* result set*/
				current.Close();
				/* need to get the next sql to be passed to SAP... !!! */
				current = null;
				EvdeFen.Sql.SqlParser[] sp = this.NextPendingSlices();
				if(sp != null) {
					if (this.Compose(sp, false) && current!=null) {
						/* need to move before first row */
						current.Absolute(-1);
						current.AddNextPageWatcher(this.pageWatcher);
					}
				}
			}
			return current != null && this.Next();
		}

		public bool Absolute(int row) {
			return current != null && current.Absolute(row);
		}

		public void Close() {
			if (current != null) {
				current.Close();
				current = null;
			}
		}

		public EvdeFen.Sql.ColumnInfo[] GetMetadata() {
			return metadata;
		}

		public object GetValue(int columnIdx) {
			if (current == null) {
				return null;
			}
			else {
				return current.GetValue(columnIdx);
			}
		}

		public object GetValue(int columnIdx, int rowIdx) {
			return current == null ? null : current.GetValue(columnIdx, rowIdx);
		}

		public int GetColumnCount() {
			return metadata == null ? 0 : metadata.Length;
		}

		public int GetRowsAffected() {
			return current == null ? 0 :  current.GetRowsAffected();
		}

		/// <summary>
		/// Stored so that sets composed later in Next get the same watcher.
		/// </summary>
		public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher w) {
			this.pageWatcher = w;
			if(current != null) current.AddNextPageWatcher(w);
		}
	}
}
