namespace SapHana.Metadata
{
	/// <summary>
	/// A node of a JSON transaction schema as read: its id (H sets, K reads), min and max use (L,
	/// C), whether it is a choice (e), its child nodes (K adds one) and syntax rules (O). A node
	/// with no children names a segment of the dictionary.
	/// </summary>
	internal class LoopDefinition
	{
		private string id = "";
		private int min;
		private int max = 1;
		private bool choice;
		private readonly ObjectList children = new ObjectList();
		private ObjectList rules = new ObjectList();

		public void H(string value)
		{
			id = value == null ? "" : value.Trim();
		}

		public string K()
		{
			return id;
		}

		public void L(int value)
		{
			min = value;
		}

		public void C(int value)
		{
			max = value;
		}

		public void e(bool value)
		{
			choice = value;
		}

		public void K(LoopDefinition child)
		{
			children.Add(child);
		}

		public void O(ObjectList value)
		{
			rules = value;
		}

		internal int GetMin()
		{
			return min;
		}

		internal int GetMax()
		{
			return max;
		}

		internal bool IsChoice()
		{
			return choice;
		}

		internal int GetChildCount()
		{
			return children.Count;
		}

		internal LoopDefinition GetChild(int index)
		{
			return (LoopDefinition)children[index];
		}
	}
}
