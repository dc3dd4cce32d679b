using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>A subquery of several columns, compared with a row value as in (a, b) IN (SELECT x, y ...).</summary>
	internal class RowSubqueryOperand : SubqueryOperand
	{
		public RowSubqueryOperand(SqlSubQueryExpression query, IExpression parent, Func<SqlQueryStatement, ItemList3<IValue[]>> run) : base(query, parent, run)
		{
		}
	}
}
