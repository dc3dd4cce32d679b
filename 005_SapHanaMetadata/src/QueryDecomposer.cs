using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Splits a query between the next data-access layer and local evaluation from the answer of
	/// IQueryEvaluation: G(result, whole) records that answer (whole: nothing is pushed down), G(rank)
	/// lists the parts the next layer cannot run at a clause, m tells whether everything runs
	/// locally, u is the clause level being pushed, i the row scope an IN over a subquery may be
	/// sent with (a list of rows when the source reads several ids at once, one row otherwise).
	/// </summary>
	internal class QueryDecomposer
	{
		private readonly SqlStatement statement;
		private readonly ConnectionWrapper connection;
		private readonly ExecutionPolicy policy;
		private IQueryEvaluationResult evaluation;
		private bool whole = true;

		public QueryDecomposer(SqlStatement statement, ConnectionWrapper connection, ExecutionPolicy policy)
		{
			this.statement = statement;
			this.connection = connection;
			this.policy = policy;
		}

		public void G(IQueryEvaluationResult evaluation, bool whole)
		{
			this.evaluation = evaluation;
			this.whole = whole;
		}

		public ItemList3<object> G(OperationRank rank)
		{
			if (evaluation == null)
			{
				return new ItemList3<object>();
			}
			IndexMap<OperationRank, ItemList3<object>> byRank = evaluation.GetUnsupportedOperations();
			if (byRank == null)
			{
				return evaluation.GetUnsupportedElements() ?? new ItemList3<object>();
			}
			return byRank.Get(rank) ?? new ItemList3<object>();
		}

		public bool m()
		{
			return whole;
		}

		public OperationRank u()
		{
			return OperationRank.Where;
		}

		public object i(ISqlCloneable condition)
		{
			return connection != null && connection.GetBoolOption(DbOptions.SupportsAccessMultipleIdSelect, false)
				? new InListSendPolicy(InListSendPolicy.RowContextKind.MULTIPLE_ROWS_CONTEXT, -1)
				: new InListSendPolicy(InListSendPolicy.RowContextKind.SINGLE_ROW_CONTEXT, 1);
		}

		/// <summary>True when the evaluation left nothing for local evaluation.</summary>
		public bool IsFullyPushed()
		{
			return !whole && G(OperationRank.Where).Count == 0 && (evaluation == null || evaluation.GetUnsupportedElements() == null || evaluation.GetUnsupportedElements().Count == 0);
		}

		/// <summary>
		/// A result the decomposer produces itself, or null to have the model run the decomposed
		/// query. It produces one only when nothing is left for local evaluation: then the
		/// statement goes to the top of the data-access chain as it is.
		/// </summary>
		public IResultSet N(PreparedStatement statement, int limit, QueryExecutionModel model, ConnectionWrapper connection)
		{
			if (!IsFullyPushed())
			{
				return null;
			}
			return model.GetUnderlyingAccess().ExecuteQuery(statement, statement.GetQueryParameters(), limit);
		}
	}
}
