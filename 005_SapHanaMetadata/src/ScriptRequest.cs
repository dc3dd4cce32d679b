namespace SapHana.Metadata
{
	/// <summary>
	/// A request to run a provider script: the catalog, schema and table it is for (null for
	/// OAuth scripts), the query type, the script, flags, why it runs and its named inputs.
	/// </summary>
	internal sealed class ScriptRequest
	{
		public readonly string Catalog;
		public readonly string Schema;
		public readonly string Table;
		public readonly int QueryType;
		public readonly object Script;
		public readonly int Flags;
		public readonly RequestKind Kind;
		public readonly HeaderDictionary Parameters;

		public ScriptRequest(string catalog, string schema, string table, int queryType, object script, int flags, RequestKind kind, HeaderDictionary parameters)
		{
			Catalog = catalog;
			Schema = schema;
			Table = table;
			QueryType = queryType;
			Script = script;
			Flags = flags;
			Kind = kind;
			Parameters = parameters ?? new HeaderDictionary();
		}
	}
}
