/*
 * Evaluates the amount formula for each row and scales the number into a TimeSpan by the
 * interval's unit name.
 */
using System;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>INTERVAL n UNIT as a TimeSpan (units from microsecond to week); null gives null.</summary>
	internal sealed class IntervalFormula : FormulaBase
	{
		private readonly SqlIntervalExpression interval;
		private readonly IFormula value;

		public IntervalFormula(SqlIntervalExpression interval)
		{
			this.interval = interval;
			// The amount formula is built once here and reused on every evaluation.
			this.value = FormulaBuilder.Instance.Build(interval.GetValue());
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object amount = this.value.Evaluate(context, rset);
			if (amount == null) return null;
			// Any numeric or text amount goes through invariant-culture conversion, so a text
			// "1.5" reads with a dot as separator.
			double n = Convert.ToDouble(amount, CultureInfo.InvariantCulture);
			// The unit is compared without case, and a null unit becomes "", which falls to the
			// error branch.
			switch ((this.interval.GetUnit() ?? "").ToUpperInvariant())
			{
				// One tick is 100 ns, so n microseconds are n*10 ticks: 3 gives 30 ticks; the cast
				// drops fractions, so 0.05 gives 0.
				case "MICROSECOND": return TimeSpan.FromTicks((long)(n * 10));
				case "MILLISECOND": return TimeSpan.FromMilliseconds(n);
				case "SECOND": return TimeSpan.FromSeconds(n);
				case "MINUTE": return TimeSpan.FromMinutes(n);
				case "HOUR": return TimeSpan.FromHours(n);
				case "DAY": return TimeSpan.FromDays(n);
				case "WEEK": return TimeSpan.FromDays(7 * n);
				default: throw new NotSupportedException("Interval unit " + this.interval.GetUnit() + " is not supported in a formula.");
			}
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			return new ResultDataType(-99, 0, 0, 0);
		}

		public override bool ResultIsConstant()
		{
			// The unit is fixed, so the result is constant exactly when the amount is.
			return this.value.ResultIsConstant();
		}
	}
}
