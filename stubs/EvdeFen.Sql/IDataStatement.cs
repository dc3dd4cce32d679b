// Stand-in for outside engine code (EvdeFen.Sql): a statement created by a data access for one
// query. Interface only.
namespace EvdeFen.Sql
{
	internal interface IDataStatement
	{
		SQLQuery GetQuery();
		void Close();
	}
}
