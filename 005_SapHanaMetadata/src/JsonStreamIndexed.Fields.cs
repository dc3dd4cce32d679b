namespace SapHana.Metadata
{
	/// <summary>
	/// The fields of JsonStreamIndexed. ArrayPath is the path with array indexes ("/json/items[2]/a"),
	/// NestedArrayPath the same for arrays of arrays (kept only with TrackNestedArrays). SetNameMap
	/// sets HasIndexedKeys and HasArrayKeys from the mapped paths. With IndexingEnabled each row gets
	/// an index column (IndexColumnName, and OuterIndexPrefix + IndexColumnName for the outer index):
	/// IndexMode 1 counts per repeat path in IndexSlots, IndexCounters and IndexNames (names made with
	/// JsonPathColumnNames and NameSeparator), IndexMode 2 counts outer rows (slot 0) and inner rows (slot 1) below a
	/// base path BasePathLength characters long; 0 turns indexing off. OuterIndexColumn is the
	/// position of the first index column resolved, -1 until then.
	/// </summary>
	internal partial class JsonStreamIndexed
	{
		protected internal PathTracker ArrayPath;
		protected internal PathTracker NestedArrayPath;
		protected internal bool HasIndexedKeys;
		protected internal bool HasArrayKeys;
		protected internal bool TrackNestedArrays;
		protected internal bool IndexingEnabled;
		protected internal int IndexMode;
		protected internal int BasePathLength;
		protected internal string IndexColumnName = "_index";
		protected internal string OuterIndexPrefix = "";
		protected internal string NameSeparator = ".";
		protected internal int OuterIndexColumn = -1;
		protected internal int[] IndexCounters = new int[4];
		protected internal string[] IndexNames = new string[4];
		protected internal IndexMap<string, int> IndexSlots = new IndexMap<string, int>();

		public JsonStreamIndexed(ConnectionHandle3 c) : base(c)
		{
			ArrayPath = new PathTracker(StackConfig);
			NestedArrayPath = new PathTracker(StackConfig);
		}
	}
}
