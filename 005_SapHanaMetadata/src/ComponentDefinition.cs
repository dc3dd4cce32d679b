namespace SapHana.Metadata
{
	/// <summary>
	/// A composite element of the runtime schema: i counts its components, u(index) reads one
	/// (null past the end), J tells whether it is optional, y is its id.
	/// </summary>
	internal class ComponentDefinition : ElementDefinition
	{
		public bool G()
		{
			return HasComponents();
		}

		public bool J()
		{
			return !IsRequired();
		}

		public int i()
		{
			return GetComponentCount();
		}

		public ElementDefinition u(int index)
		{
			return GetComponent(index);
		}

		public string y()
		{
			return GetId();
		}
	}
}
