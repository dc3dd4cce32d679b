using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>INSERT INTO table (columns) VALUES (each column's value expression).</summary>
	internal class SqlInsertStatement : SqlXsertStatement
	{
		public SqlInsertStatement(object dialectProcessor) : base(dialectProcessor)
		{
		}
	}
}
