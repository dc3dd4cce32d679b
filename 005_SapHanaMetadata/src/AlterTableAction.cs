using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>An ALTER TABLE action: its option and, for column actions, the column definitions.</summary>
	internal class AlterTableAction : AlterAction
	{
		private readonly SqlAlterOptions option;
		private readonly SqlCollection<SqlColumnDefinition> columns;

		public AlterTableAction(SqlAlterOptions option, SqlCollection<SqlColumnDefinition> columns)
		{
			this.option = option;
			this.columns = columns;
		}

		public SqlAlterOptions GetAlterOption()
		{
			return this.option;
		}

		public SqlCollection<SqlColumnDefinition> GetColumnDefinitions()
		{
			return this.columns;
		}
	}
}
