// Stand-in for outside engine code (EvdeFen.Sql): a marker for listeners that result sets hand on
// to their sources; the project calls no member of it.
namespace EvdeFen.Sql
{
	internal interface INextPageWatcher
	{
	}
}
