using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>A condition the query model can take criteria from, table by table.</summary>
	internal interface yh
	{
		/// <summary>
		/// The criteria the condition puts on the columns of table, keeping those whose binding is
		/// at least bindings; null when it restricts none of them. index is the table's position
		/// in the join, -1 for any.
		/// </summary>
		yu i(SqlTable table, int index, yB bindings, ColumnMetaLookup lookup);
	}
}
