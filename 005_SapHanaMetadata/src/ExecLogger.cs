using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>Writes execution messages of the query engine to a connection's logger.</summary>
	internal static class ExecLogger
	{
		public static void H(int level, string message, ILogger logger)
		{
			logger.Log(level, LogCategory.D, message, new object[0]);
		}
	}
}
