namespace SapHana.Metadata
{
	/// <summary>
	/// Takes an identifier out of the quotes it may already have ([x], "x" or `x`, with doubled
	/// closing quotes undone), so that the dialect can quote it again once.
	/// </summary>
	internal static class NameFormatter
	{
		public static string Normalize(string name, object options)
		{
			if (name == null || name.Length < 2) return name;
			char open = name[0], close = name[name.Length - 1];
			bool quoted = (open == '[' && close == ']') || (open == '"' && close == '"') || (open == '`' && close == '`');
			if (!quoted) return name;
			string inner = name.Substring(1, name.Length - 2);
			return inner.Replace(new string(close, 2), close.ToString());
		}
	}
}
