// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	internal enum JoinType
	{
		NONE, INNER, LEFT, RIGHT, FULL, CROSS, NATURAL, COMMA
	}
}
