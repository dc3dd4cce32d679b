namespace SapHana.Metadata
{
	/// <summary>
	/// Describes a script directive: its name, the tags it is written with (rsb:, api: and arc:
	/// spellings) and the names of its required attributes.
	/// </summary>
	internal sealed class DirectiveInfo
	{
		private readonly string name;
		private readonly string[] tags;
		private readonly string[] requiredAttributes;

		public DirectiveInfo(string name, string tag, string apiTag, string arcTag, params string[] requiredAttributes)
		{
			this.name = name;
			this.tags = new string[] { tag, apiTag, arcTag };
			this.requiredAttributes = requiredAttributes;
		}

		/// <summary>The name the directive is reported under: its first tag (or its name when it has none).</summary>
		public string H(DomNode node)
		{
			return this.tags[0] ?? this.name;
		}
	}
}
