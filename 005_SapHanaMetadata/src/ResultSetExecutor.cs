// Stand-in in part: it refuses to evaluate locally the part of a query the source cannot run (NotSupportedException).
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Runs a decomposed query for a query-execution model and is its result. A query that the
	/// decomposer pushed down whole runs on the top of the data-access chain; evaluating the rest
	/// locally (joins, filters and aggregates over rows in memory) is the SQL engine's work and
	/// throws NotSupportedException.
	/// </summary>
	internal class ResultSetExecutor : IResultSet
	{
		private readonly QueryExecutionModel model;
		private IResultSet result;

		public ResultSetExecutor(QueryExecutionModel model)
		{
			this.model = model;
		}

		public void K(PreparedStatement statement, int limit, QueryDecomposer decomposer)
		{
			if (!decomposer.IsFullyPushed())
			{
				throw new NotSupportedException("ResultSetExecutor: evaluating the parts of a query the source cannot run needs the SQL engine.");
			}
			this.result = model.GetUnderlyingAccess().ExecuteQuery(statement, statement.GetQueryParameters(), limit);
		}

		private IResultSet Result()
		{
			if (result == null)
			{
				throw new InvalidOperationException("The query has not been run.");
			}
			return result;
		}

		public bool Previous() { return Result().Previous(); }
		public bool Next() { return Result().Next(); }
		public bool Absolute(int row) { return Result().Absolute(row); }
		public void Close() { if (result != null) result.Close(); }
		public ColumnInfo[] GetMetadata() { return Result().GetMetadata(); }
		public object GetValue(int column) { return Result().GetValue(column); }
		public object GetValue(int column, int dataType) { return Result().GetValue(column, dataType); }
		public int GetColumnCount() { return Result().GetColumnCount(); }
		public int GetRowsAffected() { return Result().GetRowsAffected(); }
		public void AddNextPageWatcher(INextPageWatcher watcher) { Result().AddNextPageWatcher(watcher); }
	}
}
