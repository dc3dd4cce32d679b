// Stand-in for outside engine code (EvdeFen.Sql): REPLICATE table, the statement that copies a
// source table into the local cache.
namespace EvdeFen.Sql
{
	internal class SqlReplicateStatement : SqlStatement
	{
		public SqlReplicateStatement(Dialect dialect) : base(dialect)
		{
		}
	}
}
