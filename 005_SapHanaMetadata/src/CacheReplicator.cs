using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Runs a REPLICATE statement: copies every row of a source table into a table of the same name
	/// in the connection's cache. jnt holds the settings of the copy (D: create the cache table,
	/// B: the cache provider, f: the cache connection), p the tolerance in seconds: a table copied
	/// less than p seconds ago is not copied again. With truncate set, the cache table is emptied
	/// before the copy rather than dropped.
	/// </summary>
	internal class CacheReplicator : QueryStatementBase
	{
		private static readonly Dictionary<string, DateTime> lastCopies = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
		private readonly bool truncate;
		public ReplicationSettings jnt;
		public new int p;

		public CacheReplicator(bool truncate)
		{
			this.truncate = truncate;
		}

		protected internal override void PrepareQuery()
		{
			if (!(f.GetStatement() is SqlReplicateStatement) || f.GetStatement().GetTable() == null)
			{
				throw new EvaluationException("CacheReplicator", "Only REPLICATE statements of one table can be run here.");
			}
			jnt = new ReplicationSettings();
		}

		protected internal override IResultSet CreateResultSet()
		{
			SqlTable source = f.GetStatement().GetTable();
			SqlTable target = SqlTable.CreateBuilder(null, null, source.GetName()).Build();
			lock (lastCopies)
			{
				DateTime last;
				if (!jnt.D && lastCopies.TryGetValue(source.GetFullName(), out last) && (DateTime.UtcNow - last).TotalSeconds < p)
				{
					return new UpdateResultSet(0);
				}
			}
			IDataAccess cache = U.ll(false);
			if (cache == null)
			{
				throw new EvaluationException("CacheReplicator", "The connection has no cache to copy into.");
			}
			DbCommandRunner runner = new DbCommandRunner(cache);
			if (!jnt.D && truncate)
			{
				IDataStatement delete = runner.CreateStatement(new SQLQuery(SqlParser.Parse("DELETE FROM " + SqlBuilder.CreateBuilder().BuildTable(target)), 1));
				runner.ExecuteQuery(delete, new QueryParameterCollection(), 0);
			}
			IDataAccess access = Rb();
			IDataStatement select = access.CreateStatement(new SQLQuery(SqlParser.Parse("SELECT * FROM " + SqlBuilder.CreateBuilder().BuildTable(source)), 1));
			IResultSet rows = access.ExecuteQuery(select, izg, 0);
			ResultWrapper written;
			try
			{
				int create = jnt.D || !truncate ? 1 : 0;
				written = new RecordBatchInserter(runner).ExecuteInsertBatch(rows, target, new QueryOptions(create, create, false));
			}
			finally
			{
				rows.Close();
			}
			if (written.Error != null)
			{
				throw new EvaluationException("CacheReplicator", "Copying " + source.GetFullName() + " into the cache failed: " + written.Error.Message, written.Error);
			}
			lock (lastCopies)
			{
				lastCopies[source.GetFullName()] = DateTime.UtcNow;
			}
			return new UpdateResultSet(written.Count);
		}

		/// <summary>D: create the cache table; B: the cache provider; f: the cache connection.</summary>
		public sealed class ReplicationSettings
		{
			public bool D;
			public string B;
			public string f;
		}
	}
}
