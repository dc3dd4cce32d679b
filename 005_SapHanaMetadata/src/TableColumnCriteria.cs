namespace SapHana.Metadata
{
	/// <summary>The criteria found for a table: for each of its columns, the OR of AND-groups that restrict it.</summary>
	internal class TableColumnCriteria : SortedMap<ColumnNode, CriteriaDisjunction>
	{
		public TableColumnCriteria(IColumnNodeComparer comparer) : base(comparer)
		{
		}
	}
}
