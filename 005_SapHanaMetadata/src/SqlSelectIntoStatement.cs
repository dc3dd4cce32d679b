using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>SELECT ... INTO target: a query whose rows go into a new table.</summary>
	internal class SqlSelectIntoStatement : SqlSelectStatement
	{
		public SqlSelectIntoStatement(object dialectProcessor) : base(dialectProcessor)
		{
		}
	}
}
