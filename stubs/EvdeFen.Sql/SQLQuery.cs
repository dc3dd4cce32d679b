// Stand-in for outside engine code (EvdeFen.Sql): a query handed to a data access: the parser that
// holds it, its command type (1 is a plain SQL text command) and the settings that travel with it.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal class SQLQuery
	{
		private SqlParser query;
		private readonly int commandType;
		private readonly string catalog;
		private readonly string schema;
		private IndexMap<string, object> settings;

		public SQLQuery(SqlParser query) : this(query, 1)
		{
		}

		public SQLQuery(SqlParser query, int commandType) : this(query, commandType, null, null)
		{
		}

		public SQLQuery(SqlParser query, int commandType, string catalog, string schema)
		{
			this.query = query;
			this.commandType = commandType;
			this.catalog = catalog;
			this.schema = schema;
		}

		public SqlParser GetQuery()
		{
			return this.query;
		}

		public void SetQuery(SqlParser query)
		{
			this.query = query;
		}

		public int GetCommandType()
		{
			return this.commandType;
		}

		public void SetSettings(IndexMap<string, object> settings)
		{
			this.settings = settings;
		}
	}
}
