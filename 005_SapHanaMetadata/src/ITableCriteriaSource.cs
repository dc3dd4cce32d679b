using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>A condition the query model can take criteria from, table by table.</summary>
	internal interface ITableCriteriaSource
	{
		/// <summary>
		/// The criteria the condition puts on the columns of table, keeping those whose binding is
		/// at least bindings; null when it restricts none of them. index is the table's position
		/// in the join, -1 for any.
		/// </summary>
		TableColumnCriteria i(SqlTable table, int index, CriterionBinding bindings, ColumnMetaLookup lookup);
	}
}
