namespace SapHana.Metadata
{
	/// <summary>Checks the alias a subquery or parenthesised join is given.</summary>
	internal static class AliasChecker
	{
		/// <summary>True for a usable alias: one that is not missing or blank.</summary>
		public static bool G(string alias)
		{
			return alias != null && alias.Trim().Length > 0;
		}
	}
}
