/*
 * Holds an EXISTS condition's subquery as a condition node and returns it unchanged.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>EXISTS (SELECT ...).</summary>
	internal class SqlConditionExists : SqlConditionNode
	{
		private readonly SqlQueryStatement subQuery;

		public SqlConditionExists(SqlQueryStatement subQuery)
		{
			this.subQuery = subQuery;
		}

		public SqlQueryStatement GetSubQuery() { return this.subQuery; }
	}
}
