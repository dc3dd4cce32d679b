using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>Matches a file name against a file mask (* and ?); an empty mask matches every name.</summary>
	internal static class FileMaskMatcher
	{
		public static bool Matches(string name, string mask, bool ignoreCase)
		{
			if (string.IsNullOrEmpty(mask)) return true;
			if (name == null) return false;
			if (ignoreCase)
				return WildcardMatcher.A(name.ToUpper(CultureInfo.InvariantCulture), mask.ToUpper(CultureInfo.InvariantCulture));
			return WildcardMatcher.A(name, mask);
		}
	}
}
