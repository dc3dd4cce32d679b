/*
 * Gives TIMESTAMPDIFF a rewrite only when the call has exactly three parameters and a known
 * interval; otherwise the column comes back unchanged. The interval keyword is read with
 * TimestampAddRewriter's IntervalName, and the start and end arguments are collected once for
 * every case. Units the server counts directly map to one call, and larger units divide a finer
 * count through Divided.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Rewrites TIMESTAMPDIFF(interval, start, end) with the server's *_BETWEEN functions:
	/// SECONDS_BETWEEN (divided by 60 or 3600 for minutes and hours), DAYS_BETWEEN (divided by 7 for
	/// weeks), MONTHS_BETWEEN (divided by 3 for quarters), YEARS_BETWEEN, and NANO100_BETWEEN
	/// divided by 10 for fractions of a second (microseconds).
	/// </summary>
	internal sealed class TimestampDiffRewriter : TimestampRewriter
	{
		public TimestampDiffRewriter()
		{
			this.FunctionName = "TIMESTAMPDIFF";
		}

		public override SqlExpression Rewrite(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			SqlCollection<SqlExpression> parameters = formula.GetParameters();
			if (parameters == null || parameters.Size() != 3)
			{
				return column;
			}
			// The argument order stays start, then end, as in the original call.
			SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
			arguments.Add(parameters.Get(1));
			arguments.Add(parameters.Get(2));
			// IntervalName trims quotes, upper-cases the keyword and drops SQL_TSI_, so
			// 'sql_tsi_hour' and HOUR land on the same case.
			switch (TimestampAddRewriter.IntervalName(parameters.Get(0)))
			{
				case "FRAC_SECOND": return Divided("NANO100_BETWEEN", arguments, FormulaRewriteBase.Ten, formula);
				case "SECOND": return FormulaRewriteBase.CreateFormulaColumn("SECONDS_BETWEEN", arguments, formula);
				case "MINUTE": return Divided("SECONDS_BETWEEN", arguments, FormulaRewriteBase.Sixty, formula);
				case "HOUR": return Divided("SECONDS_BETWEEN", arguments, FormulaRewriteBase.SecondsPerHour, formula);
				case "DAY": return FormulaRewriteBase.CreateFormulaColumn("DAYS_BETWEEN", arguments, formula);
				case "WEEK": return Divided("DAYS_BETWEEN", arguments, FormulaRewriteBase.Seven, formula);
				case "MONTH": return FormulaRewriteBase.CreateFormulaColumn("MONTHS_BETWEEN", arguments, formula);
				case "QUARTER": return Divided("MONTHS_BETWEEN", arguments, FormulaRewriteBase.Three, formula);
				case "YEAR": return FormulaRewriteBase.CreateFormulaColumn("YEARS_BETWEEN", arguments, formula);
				default: return column;
			}
		}

		/// <summary>FLOOR(name(args) / divisor), keeping the original alias.</summary>
		private static SqlExpression Divided(string name, SqlCollection<SqlExpression> arguments, SqlExpression divisor, SqlFormulaColumn original)
		{
			SqlCollection<SqlExpression> floorArguments = new SqlCollection<SqlExpression>();
			// Only the outer FLOOR goes through CreateFormulaColumn with the original; the inner
			// call is built with no such column. For MINUTE, 150 seconds gives FLOOR(150 / 60),
			// that is FLOOR(2.5) = 2.
			floorArguments.Add(new SqlOperationExpression(SqlOperationType.DIVIDE, FormulaRewriteBase.CreateFormulaColumnCore(name, null, arguments), divisor));
			return FormulaRewriteBase.CreateFormulaColumn("FLOOR", floorArguments, original);
		}
	}
}
