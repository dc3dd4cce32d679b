/*
 * Forwards each call to the one data access given at construction: create a statement from a
 * query, prepare it, then execute it with parameters and a row cap.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Runs statements on one data access: create, prepare, execute with parameters.</summary>
	internal class DbCommandRunner
	{
		private readonly IDataAccess access;

		public DbCommandRunner(IDataAccess access)
		{
			this.access = access;
		}

		public IDataStatement CreateStatement(SQLQuery query)
		{
			return access.CreateStatement(query);
		}

		public PreparedResult PrepareQuery(IDataStatement statement)
		{
			return access.PrepareQuery(statement);
		}

		public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int maxRows)
		{
			return access.ExecuteQuery(statement, parameters, maxRows);
		}
	}
}
