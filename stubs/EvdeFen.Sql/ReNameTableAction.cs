// Stand-in for outside engine code (EvdeFen.Sql): ALTER TABLE ... RENAME TO target, holding what
// the parser gives it.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	internal class ReNameTableAction : AlterTableAction
	{
		private readonly SqlTable target;

		public ReNameTableAction(SqlTable target) : base(SqlAlterOptions.RENAME_TABLE, null)
		{
			this.target = target;
		}

		public SqlTable GetNameToTable()
		{
			return this.target;
		}
	}
}
