/*
 * Holds the existing column and its new name for a RENAME COLUMN change, which callers read back
 * through the two getters.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>ALTER TABLE ... RENAME COLUMN source TO target.</summary>
	internal class ReNameColumnAction : AlterTableAction
	{
		private readonly SqlColumn source;
		private readonly SqlColumn target;

		/// <summary>
		/// The base gets the RENAME_COLUMN option and null as its second argument.
		/// </summary>
		public ReNameColumnAction(SqlColumn source, SqlColumn target) : base(SqlAlterOptions.RENAME_COLUMN, null)
		{
			this.source = source;
			this.target = target;
		}

		public SqlColumn GetSrcColumn()
		{
			return this.source;
		}

		public SqlColumn GetNameToColumn()
		{
			return this.target;
		}
	}
}
