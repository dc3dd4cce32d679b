/*
 * Keeps a private IndexMap from int keys to CachedRow values, created empty.
 */
namespace SapHana.Metadata
{
	internal class RowCache
	{
		private IndexMap<int, CachedRow> rows;

		public RowCache()
		{
			rows = new IndexMap<int, CachedRow>();
		}
	}
}
