using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>The slice collector that keeps each query once, by reference.</summary>
	internal class DistinctSliceQueryCollector : SliceQueryCollector
	{
		public override void O(SqlQueryStatement statement)
		{
			if (!q().Contains(statement))
			{
				base.O(statement);
			}
		}
	}
}
