// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
namespace EvdeFen.Sql
{
	internal enum ComparisonType
	{
		EQUAL, NOT_EQUAL, BIGGER, BIGGER_EQUAL, SMALLER, SMALLER_EQUAL, IS, IS_NOT, LIKE, IN, NOT_IN, CONTAINS, FALSE
	}
}
