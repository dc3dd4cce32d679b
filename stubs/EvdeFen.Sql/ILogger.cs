// Stand-in for outside engine code (EvdeFen.Sql): the log sink a connection hands out. Interface
// only; the host program supplies the implementation.
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	/// <summary>Levels run from 0 (errors) to 5 (raw data); messages may hold {0}-style placeholders for args.</summary>
	internal interface ILogger
	{
		void Log(int level, ILogModule module, string message, params object[] args);
		void Log(int level, string module, string message, params object[] args);
		void Log(int level, ILogModule module, byte[] data, int offset, int count);
		bool IsEnabled(int level, ILogModule module);
	}
}
