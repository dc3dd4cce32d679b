using System.Collections.Generic;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Column names made from JSON paths: the parts after "/json", without array indexes and escapes,
	/// and without wildcard parts when asked. K gives the last part, R with full set all parts joined
	/// with the separator.
	/// </summary>
	internal static class JsonPathColumnNames
	{
		public static string K(string path, string separator, bool skipWildcards)
		{
			return R(path, separator, skipWildcards, false);
		}

		public static string R(string path, string separator, bool skipWildcards, bool full)
		{
			List<string> names = new List<string>();
			List<string> parts = PathTracker.Parts(PathTracker.s(path ?? "", false));
			for (int k = 0; k < parts.Count; k++)
			{
				string name = Unescape(parts[k].TrimStart('/'));
				if (name.Length == 0 || (k == 0 && name == "json") || (skipWildcards && name == JsonStreamBase.WildcardToken))
				{
					continue;
				}
				names.Add(name);
			}
			if (names.Count == 0)
			{
				return "json";
			}
			return full ? string.Join(separator, names) : names[names.Count - 1];
		}

		private static string Unescape(string text)
		{
			StringBuilder result = new StringBuilder();
			for (int k = 0; k < text.Length; k++)
			{
				if (text[k] == '\\' && k + 1 < text.Length)
				{
					k++;
				}
				result.Append(text[k]);
			}
			return result.ToString();
		}
	}
}
