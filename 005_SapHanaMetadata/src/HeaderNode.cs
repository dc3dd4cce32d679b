/*
 * Sealed node holding a name, a string-to-int index and a list of HeaderLeaf children.
 */
namespace SapHana.Metadata
{
	internal sealed class HeaderNode
	  {
		private string name;
		private IndexMap<string, int> childIndex = new IndexMap<string, int>();
		private ItemList<HeaderLeaf> children = new ItemList<HeaderLeaf>();
		public HeaderNode(string name) {
			this.name = name;
		}
	}
}
