namespace SapHana.Metadata
{
	/// <summary>
	/// A node of a read JSON document: its name (v/GetName: the member name, or the array's name for
	/// an array item), its text (uv/GetText: a string unescaped, any other value as written), its
	/// first child (uO) and next sibling (uu).
	/// </summary>
	internal class JsonEntry
	{
		private readonly string name;
		private readonly string text;
		private JsonEntry firstChild;
		private JsonEntry lastChild;
		private JsonEntry next;

		public JsonEntry(string name, string text)
		{
			this.name = name ?? "";
			this.text = text ?? "";
		}

		public string v()
		{
			return name;
		}

		public string GetName()
		{
			return name;
		}

		public string uv()
		{
			return text;
		}

		public string GetText()
		{
			return text;
		}

		public JsonEntry uO()
		{
			return firstChild;
		}

		public JsonEntry uu()
		{
			return next;
		}

		public void Add(JsonEntry child)
		{
			if (lastChild == null)
			{
				firstChild = child;
			}
			else
			{
				lastChild.next = child;
			}
			lastChild = child;
		}
	}
}
