namespace SapHana.Metadata
{
	/// <summary>
	/// The fields of JsonStreamAggregates. Aggregates rebuilds the JSON text of each mapped object or
	/// array (an aggregate) while it is read; AggregateMap maps container paths to column names beside
	/// NameMap. TrackAggregates is on while a mapped path may still be a container: RemainingPaths
	/// holds the mapped paths no scalar value has been read at yet, and tracking stops when none is
	/// left (TrackingSuspended pauses that check). LastValue is the last scalar read outside an
	/// aggregate and PendingAggregate marks a scalar just added to one. CapturingPageValue is set
	/// while a page path's container is being rebuilt for the page link. ForceTracking tracks outside
	/// rows too, UseHierarchy lets a container at the row path restart the open aggregate, and
	/// TrackArrayAggregates and TrackIndexedAggregates also try the array paths ("a[2]" forms) against
	/// AggregateMap.
	/// </summary>
	internal partial class JsonStreamAggregates
	{
		protected internal NestingTracker Aggregates = new NestingTracker();
		protected internal AttributeTable AggregateMap;
		protected internal AttributeTable RemainingPaths;
		protected internal bool TrackAggregates;
		protected internal bool TrackingSuspended;
		protected internal bool ForceTracking;
		protected internal bool UseHierarchy;
		protected internal bool TrackArrayAggregates;
		protected internal bool TrackIndexedAggregates;
		protected internal bool CapturingPageValue;
		protected internal bool PendingAggregate;
		protected internal string LastValue;

		public JsonStreamAggregates(ConnectionHandle3 c) : base(c)
		{
		}

		protected internal bool HasAggregateMap
		{
			get { return AggregateMap != null && AggregateMap.O() > 0; }
		}

		/// <summary>Whether any path is mapped to a column, so a container may have to be rebuilt as a value.</summary>
		protected internal bool HasAggregates
		{
			get { return HasNameMap || HasAggregateMap; }
		}
	}
}
