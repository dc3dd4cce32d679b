using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Builds results the driver answers locally: W takes columns and rows, e the columns a
	/// statement would return (described by the schema inspector), u the columns a procedure call
	/// returns when only its columns are asked for; L gives the result.
	/// </summary>
	internal class ResultSetBuilder
	{
		private readonly ConnectionWrapper connection;
		private readonly SchemaInspector inspector;
		private ColumnInfo[] metadata = new ColumnInfo[0];
		private ItemList<ValueList> rows = new ItemList<ValueList>();

		public ResultSetBuilder(ConnectionWrapper connection, SchemaInspector inspector)
		{
			this.connection = connection;
			this.inspector = inspector;
		}

		public ResultSetBuilder W(ColumnInfo[] metadata, ItemList<ValueList> rows)
		{
			this.metadata = metadata;
			this.rows = rows;
			return this;
		}

		/// <summary>The statement's columns, without rows.</summary>
		public ResultSetBuilder e(FormulaBuilder formulas, SqlStatement statement, bool describeOnly)
		{
			return W(inspector.Describe(statement), new ItemList<ValueList>());
		}

		/// <summary>The columns the mapper found for a procedure call (call), without rows: parameters are not run locally.</summary>
		public IResultSet u(SqlParser parser, ColumnMapper columns, QueryParameterCollection parameters, SqlTable call)
		{
			return W(columns.G(), new ItemList<ValueList>()).L();
		}

		public IResultSet L()
		{
			return new ListResultSet(connection, metadata, rows);
		}
	}
}
