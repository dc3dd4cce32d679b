// Stand-in for outside engine code (EvdeFen.Sql): ALTER TABLE table action, holding what the parser
// gives it.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal class SqlAlterTableStatement : SqlStatement
	{
		private readonly AlterTableAction action;

		public SqlAlterTableStatement(object dialectProcessor, SqlTable table, AlterTableAction action) : base(dialectProcessor)
		{
			SetTable(table);
			this.action = action;
		}

		public AlterTableAction GetAlterTableAction()
		{
			return this.action;
		}
	}
}
