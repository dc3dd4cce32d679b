namespace SapHana.Metadata
{
	/// <summary>
	/// The fields of JsonStreamFlatten2. Containers rebuilds the JSON text of the objects and arrays
	/// inside a row, which become values of their paths; ContainerTypes records "object" or "array"
	/// for each such path when EmitTypes is set, and IgnoreObjects leaves objects out. ElementPath is
	/// the path with array indexes that array elements are stored under; ArrayLimit is how many
	/// elements of an array get their own column (negative: all, 0: none). ValueBuffer holds the
	/// scalar text read since the last end event.
	/// </summary>
	internal partial class JsonStreamFlatten2
	{
		protected internal NestingTracker Containers = new NestingTracker();
		protected internal IndexMap<string, string> ContainerTypes = new IndexMap<string, string>();
		protected internal PathTracker ElementPath;
		protected internal TextBuilder ValueBuffer = new TextBuilder();
		protected internal bool EmitTypes;
		protected internal bool IgnoreObjects;
		protected internal int ArrayLimit = -1;

		public JsonStreamFlatten2(ConnectionHandle3 c) : base(c)
		{
			ElementPath = new PathTracker(StackConfig);
		}
	}
}
