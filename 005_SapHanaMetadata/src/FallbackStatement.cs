using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The statement a data access hands out when it keeps no state of its own: the query and the connection it belongs to.</summary>
	internal class FallbackStatement : IDataStatement
	{
		private readonly object connection;
		private readonly SQLQuery query;

		public FallbackStatement(IDataConnection connection, SQLQuery query)
		{
			this.connection = connection;
			this.query = query;
		}

		public FallbackStatement(ConnectionWrapper connection, SQLQuery query)
		{
			this.connection = connection;
			this.query = query;
		}

		public SQLQuery GetQuery()
		{
			return this.query;
		}

		/// <summary>Nothing is held on the source; the query stays readable so the statement can be rebuilt after a fail-over.</summary>
		public void Close()
		{
		}
	}
}
