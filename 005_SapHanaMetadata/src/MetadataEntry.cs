namespace SapHana.Metadata
{
	/// <summary>
	/// One metadata name (H/K) and value (G/P) of a blob or container.
	/// </summary>
	internal sealed class MetadataEntry
	{
		private string name = "";
		private string value = "";

		public void H(string value)
		{
			name = value ?? "";
		}

		public string K()
		{
			return name;
		}

		public void G(string value)
		{
			value = value ?? "";
		}

		public string P()
		{
			return value;
		}
	}
}
