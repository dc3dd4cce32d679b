// Stand-in for outside engine code (EvdeFen.Sql): the extra calls of a data access over a
// relational source. Interface only.
namespace EvdeFen.Sql
{
	internal interface IRelationalDataAccess
	{
		IResultSet GetRelationalCatalogs(string pattern);
		IResultSet GetRelationalUsers(string pattern);
		void ChangeCatalog(string catalog);
	}
}
