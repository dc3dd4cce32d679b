using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Runs the procedure an ExecSp table-valued function names: J reads the procedure from the
	/// function's first argument (a text or a name), L calls it on the connection's data access
	/// (CALL name(), or the text as given when it already holds the argument list).
	/// </summary>
	internal static class TableFunctionExecutor
	{
		public static SqlTable J(SqlExpression value)
		{
			string name = value is SqlColumn ? ((SqlColumn)value).GetColumnName() : value.Evaluate().GetValueAsString();
			if (string.IsNullOrEmpty(name))
			{
				throw new EvaluationException("ExecSP", "The ExecSP TableValueFunction names no procedure.");
			}
			return SqlTable.CreateBuilder(null, null, name.Trim()).Build();
		}

		public static IResultSet L(DataConnection connection, SqlParser query, SqlTable call)
		{
			if (call == null)
			{
				throw new EvaluationException("ExecSP", "There is no procedure to call.");
			}
			string name = call.GetName();
			string sql = "CALL " + (name.EndsWith(")") ? name : name + "()");
			IDataAccess access = connection.TM();
			IDataStatement statement = access.CreateStatement(new SQLQuery(SqlParser.Parse(sql), 1));
			return access.ExecuteQuery(statement, new QueryParameterCollection(), 0);
		}
	}
}
