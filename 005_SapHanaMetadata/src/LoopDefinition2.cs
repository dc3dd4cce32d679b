namespace SapHana.Metadata
{
	/// <summary>A loop of a transaction schema; t tells that it has no nodes to show.</summary>
	internal class LoopDefinition2 : NodeDefinition
	{
		public LoopDefinition2(string name) : base(2, name, name)
		{
		}

		public bool t()
		{
			return A() == 0;
		}
	}
}
