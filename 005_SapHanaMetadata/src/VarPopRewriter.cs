/*
 * Builds the population variance from the sample variance, which is scaled by (n - 1) / n. For the
 * values 2 and 4, VAR gives 2 and COUNT gives 2, so 2 * (2 - 1) / 2 = 1, which is their population
 * variance.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Rewrites VAR_POP(x) from the server's sample variance: VAR(x) * (COUNT(x) - 1) / COUNT(x).
	/// </summary>
	internal sealed class VarPopRewriter : TimestampRewriter
	{
		public VarPopRewriter()
		{
			this.FunctionName = "VAR_POP";
		}

		public override SqlExpression Rewrite(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			// Only a function-call column can be rewritten here, because any other column type
			// fails the cast.
			return FormulaRewriteBase.CreateOperationColumn(SqlOperationType.DIVIDE, SampleTimesCountLessOne(formula.GetParameters()), Count(formula.GetParameters()), formula);
		}

		/// <summary>VAR(x) * (COUNT(x) - 1).</summary>
		internal static SqlExpression SampleTimesCountLessOne(SqlCollection<SqlExpression> parameters)
		{
			SqlExpression countLessOne = new SqlOperationExpression(SqlOperationType.MINUS, Count(parameters), new SqlValueExpression(SqlValueType.NUMBER, "1"));
			return new SqlOperationExpression(SqlOperationType.MULTIPLY, new SqlFormulaColumn("VAR", new SqlCollection<SqlExpression>(parameters)), countLessOne);
		}

		internal static SqlExpression Count(SqlCollection<SqlExpression> parameters)
		{
			return new SqlFormulaColumn("COUNT", new SqlCollection<SqlExpression>(parameters));
		}
	}
}
