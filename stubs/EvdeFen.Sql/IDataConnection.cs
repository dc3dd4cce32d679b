// Stand-in for outside engine code (EvdeFen.Sql): the connection as the engine sees it: its
// properties, driver options and logger. Interface only.
namespace EvdeFen.Sql
{
	internal interface IDataConnection
	{
		string GetConnectionProperty(string name);
		void SetConnectionProperty(string name, string value);
		object GetDbOption(DbOptions option);
		ILogger GetLogger();
	}
}
