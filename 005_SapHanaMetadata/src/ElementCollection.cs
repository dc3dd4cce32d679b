namespace SapHana.Metadata
{
	/// <summary>
	/// The components of a data element, or of a composite component (F counts them, P reads one).
	/// Every component is made as an ElementCollection so a nested composite can be walked as one.
	/// </summary>
	internal class ElementCollection : ComponentData
	{
		public int F()
		{
			return GetCount();
		}

		public ComponentData P(int index)
		{
			return GetItem(index);
		}
	}
}
