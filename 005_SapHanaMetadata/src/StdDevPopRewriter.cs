using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Rewrites STDDEV_POP(x) as the square root of the population variance:
	/// SQRT(VAR(x) * (COUNT(x) - 1) / COUNT(x)).
	/// </summary>
	internal sealed class StdDevPopRewriter : TimestampRewriter
	{
		public StdDevPopRewriter()
		{
			this.FunctionName = "STDDEV_POP";
		}

		public override SqlExpression Rewrite(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
			arguments.Add(new SqlOperationExpression(SqlOperationType.DIVIDE, VarPopRewriter.SampleTimesCountLessOne(formula.GetParameters()), VarPopRewriter.Count(formula.GetParameters())));
			return FormulaRewriteBase.CreateFormulaColumn("SQRT", arguments, formula);
		}
	}
}
