// Stand-in for outside engine code (EvdeFen.Sql): what a data access reports after preparing a
// statement. The project only passes it on (or returns null), so it holds nothing here.
namespace EvdeFen.Sql
{
	internal class PreparedResult
	{
	}
}
