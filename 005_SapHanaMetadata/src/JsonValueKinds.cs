namespace SapHana.Metadata
{
	/// <summary>The value kinds of a tree of T nodes: igb text, o a literal.</summary>
	internal static class JsonValueKinds<T>
	{
		public static readonly NodeKind igb = NodeKind.v;
		public static readonly NodeKind o = NodeKind.H;
	}
}
