using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A statement of the query engine: its query, the parameters to run it with, and whether it
	/// was already evaluated (Md), in which case it is run as it is without asking the next
	/// data-access layer what it supports.
	/// </summary>
	internal class PreparedStatement : IDataStatement
	{
		private readonly SQLQuery query;
		private readonly QueryParameterCollection parameters;
		private readonly bool evaluated;

		public PreparedStatement(SQLQuery query, QueryParameterCollection parameters, bool evaluated)
		{
			this.query = query;
			this.parameters = parameters ?? new QueryParameterCollection();
			this.evaluated = evaluated;
		}

		public SQLQuery GetQuery()
		{
			return this.query;
		}

		public QueryParameterCollection GetQueryParameters()
		{
			return this.parameters;
		}

		public bool Md()
		{
			return this.evaluated;
		}

		/// <summary>The statement holds no source resources; its query stays readable so it can be rebuilt.</summary>
		public virtual void Close()
		{
		}
	}
}
