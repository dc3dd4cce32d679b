/*
 * Starts its node list with one unnamed root HeaderNode, entered in nodeIndex under an empty key.
 */
namespace SapHana.Metadata {
	internal class HeaderTree {
		private IndexMap<string, int> nodeIndex = new IndexMap<string, int>();
		private ItemList<HeaderNode> nodes = new ItemList<HeaderNode>();
		public HeaderTree() {
			nodeIndex.v("", nodes.i());
			nodes.Add(new HeaderNode(null));
		}
	}
}
