using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A layer of the data-access chain that evaluates queries itself (QueryExecutionModel): its
	/// connection and page settings, the statements it derives, and the local operations it builds.
	/// </summary>
	internal interface DataAccessBase
	{
		ConnectionWrapper GetConnection();
		ExecutionPolicy GetPageSettings();
		PreparedStatement CreateStatementWrapper(IDataStatement st, SqlParser q, QueryParameterCollection qpc, ConditionVisitor extraTrace);
		IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection qpc, int limit);
		IResultSet ExecuteWithEvaluation(PreparedStatement statement, int limit, bool direct);
		QueryOperation CreateOperation(SqlStatement stmt, IExecutionContext ctx, SqlTable table, JoinType joinKind);
	}
}
