/*
 * Types a subquery column by building a formula for the subquery's only select column and
 * returning its type. Values are read as in ColumnFormula.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
	using EvdeFen.Sql;

	internal sealed class SubQueryColumnFormula : ColumnFormula
	{

		
		public SubQueryColumnFormula(SqlSubQueryColumn c) : base(c)
		{
		}
		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			if (resultType == null)
			{
				SqlCollection<SqlColumn> columns = ((SqlSubQueryExpression)this.column.GetExpr()).GetQuery().GetColumns();
				// With any other column count the type stays null and is tried again on the next
				// call.
				if (columns.Size() == 1)
				{
					EvdeFen.Sql.IFormula temp = new FormulaBuilder().Build(columns.Get(0));
					resultType = temp.GetResultDataType(context);
				}
			}
			return resultType;
		}
	}
}
