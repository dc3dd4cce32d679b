namespace SapHana.Metadata
{
	/// <summary>
	/// Log verbosity levels as the loggers number them: 0 errors up to 5 raw data.
	/// </summary>
	internal static class LogLevel
	{
		public const int Info = 2;

		public const int Debug = 4;
	}
}
