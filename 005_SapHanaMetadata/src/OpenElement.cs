namespace SapHana.Metadata
{
	/// <summary>
	/// An element the XML writer has opened and not yet closed: its name as written (O()), whether
	/// content was written into it (d), and the namespace bindings declared on it (M). O(prefix, uri)
	/// declares a binding, replacing one with the same prefix; O(prefix) finds one.
	/// </summary>
	internal sealed class OpenElement
	{
		private readonly string name;
		public readonly ObjectList M = new ObjectList();
		public bool d;

		public OpenElement(string prefix, string localName, string namespaceUri)
		{
			this.name = string.IsNullOrEmpty(prefix) ? localName : prefix + ":" + localName;
		}

		public string O()
		{
			return this.name;
		}

		public NamespaceBinding O(string prefix, string namespaceUri)
		{
			NamespaceBinding binding = new NamespaceBinding(namespaceUri, prefix);
			NamespaceBinding existing = this.O(prefix);
			if (existing != null)
			{
				this.M[this.M.IndexOf(existing)] = binding;
			}
			else
			{
				this.M.Add(binding);
			}
			return binding;
		}

		public NamespaceBinding O(string prefix)
		{
			foreach (NamespaceBinding binding in this.M)
			{
				if (binding.X().Equals(prefix ?? ""))
				{
					return binding;
				}
			}
			return null;
		}
	}
}
