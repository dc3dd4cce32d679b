namespace SapHana.Metadata
{
	/// <summary>
	/// The kinds of the nodes of a JSON tree: f an array, u an object, O a member or item with a
	/// value; and the kinds of a value given to a builder: v text (written quoted), H a literal
	/// (number, true, false or null, written as it is).
	/// </summary>
	internal sealed class NodeKind
	{
		public static readonly NodeKind f = new NodeKind("array");
		public static readonly NodeKind u = new NodeKind("object");
		public static readonly NodeKind O = new NodeKind("value");
		public static readonly NodeKind v = new NodeKind("text");
		public static readonly NodeKind H = new NodeKind("literal");

		private readonly string name;

		private NodeKind(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
