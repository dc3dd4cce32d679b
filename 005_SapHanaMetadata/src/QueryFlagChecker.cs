namespace SapHana.Metadata
{
	/// <summary>Reads the query flags of a statement: m, flag 2, asks for the columns only, without rows.</summary>
	internal static class QueryFlagChecker
	{
		public static bool m(int flags)
		{
			return (flags & 2) != 0;
		}
	}
}
