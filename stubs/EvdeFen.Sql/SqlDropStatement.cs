// Stand-in for outside engine code (EvdeFen.Sql): DROP TABLE table.
namespace EvdeFen.Sql
{
	internal class SqlDropStatement : SqlStatement
	{
		public SqlDropStatement(object dialectProcessor) : base(dialectProcessor)
		{
		}
	}
}
