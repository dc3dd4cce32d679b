using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Describes the columns of a statement without running it: each select column resolved
	/// against the connection's metadata (see ColumnResolver). ajZ sets whether system objects are
	/// looked at too; services lists the connections searched besides this one.
	/// </summary>
	internal class SchemaInspector
	{
		private readonly ConnectionWrapper connection;
		private readonly SqlStatement statement;
		private readonly ItemList3<ConnectionInfo> services;
		private bool includeSystemObjects;

		public SchemaInspector(ConnectionWrapper connection, SqlStatement statement, ItemList3<ConnectionInfo> services)
		{
			this.connection = connection;
			this.statement = statement;
			this.services = services;
		}

		public void ajZ(bool includeSystem)
		{
			this.includeSystemObjects = includeSystem;
		}

		/// <summary>The columns of the statement; a column that cannot be resolved is reported as text.</summary>
		internal ColumnInfo[] Describe(SqlStatement target)
		{
			ColumnMapper mapper = new ColumnMapper(true);
			mapper.K(target.GetTable() != null && target.GetTable().HasJoin());
			ColumnResolver resolver = new ColumnResolver(connection, target);
			foreach (SqlColumn column in target.GetColumns() ?? new SqlCollection<SqlColumn>())
			{
				resolver.O(column, mapper);
			}
			return mapper.G();
		}
	}
}
