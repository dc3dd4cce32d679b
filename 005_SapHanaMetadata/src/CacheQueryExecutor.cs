using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Runs a query on the data access it is given (the local cache), as written.</summary>
	internal class CacheQueryExecutor : QueryStatementBase
	{
		protected internal override IResultSet CreateResultSet()
		{
			IDataAccess access = Rb();
			IDataStatement statement = access.CreateStatement(new SQLQuery(f, W()));
			return access.ExecuteQuery(statement, izg, t());
		}
	}
}
