namespace SapHana.Metadata
{
	/// <summary>The criteria found for a table: for each of its columns, the OR of AND-groups that restrict it.</summary>
	internal class yu : SortedMap<ColumnNode, CriteriaDisjunction>
	{
		public yu(IColumnNodeComparer comparer) : base(comparer)
		{
		}
	}
}
