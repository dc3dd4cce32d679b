using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>One named query of a WITH clause; a table of the statement may refer to it by name.</summary>
	internal class SqlCommonTableExpression
	{
		private readonly string name;
		private readonly SqlQueryStatement query;

		public SqlCommonTableExpression(string name, SqlQueryStatement query)
		{
			this.name = name;
			this.query = query;
		}

		public string GetName() { return this.name; }
		public SqlQueryStatement GetQuery() { return this.query; }
	}
}
