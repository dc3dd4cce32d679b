namespace SapHana.Metadata
{
	/// <summary>
	/// Process-wide switches of the script resolver, as bit flags; option 1 makes a directive try
	/// the precompiled scripts before the other resolver.
	/// </summary>
	internal static class ScriptOptions
	{
		public static int Flags;

		public static bool C(int option)
		{
			return (Flags & option) == option;
		}
	}
}
