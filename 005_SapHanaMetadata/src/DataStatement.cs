using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A statement the query engine derives from the caller's statement (for a part of its query):
	/// already evaluated, run with the caller's parameters, with the condition visitor that traces
	/// it. Closing it leaves the caller's statement open.
	/// </summary>
	internal class DataStatement : PreparedStatement
	{
		private readonly IDataStatement source;
		private readonly ConditionVisitor trace;

		public DataStatement(IDataStatement source, SQLQuery query, QueryParameterCollection parameters, ConditionVisitor trace)
			: base(query, parameters, true)
		{
			this.source = source;
			this.trace = trace;
		}
	}
}
