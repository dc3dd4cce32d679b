namespace SapHana.Metadata
{
	/// <summary>Markers an evaluation puts in its unsupported-element list: f a WHERE run only in part, c a partial GROUP BY.</summary>
	internal static class PartialMarkers
	{
		public static readonly object f = new object();
		public static readonly object c = new object();
	}
}
