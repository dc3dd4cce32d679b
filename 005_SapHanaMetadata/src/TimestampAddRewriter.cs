using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// Rewrites TIMESTAMPADD(interval, count, ts) with the server's date arithmetic: ADD_SECONDS for
	/// seconds, minutes and hours, ADD_DAYS for days and weeks, ADD_MONTHS for months and quarters,
	/// ADD_YEARS for years, ADD_NANO100 for fractions of a second (microseconds). The interval may
	/// be written with or without the SQL_TSI_ prefix.
	/// </summary>
	internal sealed class TimestampAddRewriter : TimestampRewriter
	{
		public TimestampAddRewriter()
		{
			this.FunctionName = "TIMESTAMPADD";
		}

		public override SqlExpression Rewrite(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			SqlCollection<SqlExpression> parameters = formula.GetParameters();
			if (parameters == null || parameters.Size() != 3)
			{
				return column;
			}
			SqlExpression count = parameters.Get(1);
			SqlExpression timestamp = parameters.Get(2);
			switch (IntervalName(parameters.Get(0)))
			{
				case "FRAC_SECOND": return Call("ADD_NANO100", timestamp, new SqlOperationExpression(SqlOperationType.MULTIPLY, count, FormulaRewriteBase.Ten), formula);
				case "SECOND": return Call("ADD_SECONDS", timestamp, count, formula);
				case "MINUTE": return Call("ADD_SECONDS", timestamp, new SqlOperationExpression(SqlOperationType.MULTIPLY, count, FormulaRewriteBase.Sixty), formula);
				case "HOUR": return Call("ADD_SECONDS", timestamp, new SqlOperationExpression(SqlOperationType.MULTIPLY, count, FormulaRewriteBase.SecondsPerHour), formula);
				case "DAY": return Call("ADD_DAYS", timestamp, count, formula);
				case "WEEK": return Call("ADD_DAYS", timestamp, new SqlOperationExpression(SqlOperationType.MULTIPLY, count, FormulaRewriteBase.Seven), formula);
				case "MONTH": return Call("ADD_MONTHS", timestamp, count, formula);
				case "QUARTER": return Call("ADD_MONTHS", timestamp, new SqlOperationExpression(SqlOperationType.MULTIPLY, count, FormulaRewriteBase.Three), formula);
				case "YEAR": return Call("ADD_YEARS", timestamp, count, formula);
				default: return column;
			}
		}

		private static SqlFormulaColumn Call(string name, SqlExpression timestamp, SqlExpression amount, SqlFormulaColumn original)
		{
			SqlCollection<SqlExpression> arguments = new SqlCollection<SqlExpression>();
			arguments.Add(timestamp);
			arguments.Add(amount);
			return FormulaRewriteBase.CreateFormulaColumn(name, arguments, original);
		}

		/// <summary>The interval keyword in upper case without its SQL_TSI_ prefix.</summary>
		internal static string IntervalName(SqlExpression interval)
		{
			string name = interval is SqlColumn ? ((SqlColumn)interval).GetColumnName() : interval is SqlValueExpression ? interval.Evaluate().GetValueAsString() : null;
			if (name == null)
			{
				return "";
			}
			name = name.Trim().Trim('\'').ToUpperInvariant();
			return name.StartsWith("SQL_TSI_") ? name.Substring(8) : name;
		}
	}
}
