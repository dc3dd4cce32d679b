/*
 * Evaluates one binary node: Evaluate gets both operand values and passes them to Compute, which
 * chooses text, double or decimal arithmetic from their runtime types. GetResultDataType works
 * instead from the operands' declared types and caches its answer on the first call. The node
 * counts as constant only when both sides are.
 */
using System;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// left op right for + - * / % and concatenation. A null operand gives null, as in SQL. Whole
	/// numbers and decimals are computed in decimal, anything floating in double; + on text
	/// concatenates.
	/// </summary>
	internal sealed class OperationFormula : FormulaBase
	{
		private readonly IFormula left;
		private readonly SqlOperationType op;
		private readonly IFormula right;
		private ResultDataType resultType;

		public OperationFormula(IFormula left, SqlOperationType op, IFormula right)
		{
			this.left = left;
			this.op = op;
			this.right = right;
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object a = this.left.Evaluate(context, rset);
			object b = this.right.Evaluate(context, rset);
			if (a == null || b == null) return null;
			return Compute(this.op, a, b);
		}

		internal static bool IsFloating(object value)
		{
			return value is double || value is float;
		}

		internal static bool IsNumber(object value)
		{
			return value is byte || value is short || value is int || value is long || value is decimal || IsFloating(value);
		}

		internal static object Compute(SqlOperationType op, object a, object b)
		{
			// When either side is text, + joins rather than adds: 'a' + 1 gives "a1", with numbers
			// formatted in invariant culture.
			if (op == SqlOperationType.CONCAT || (op == SqlOperationType.PLUS && (a is string || b is string)))
				return Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture);
			// One float or double side is enough to switch to double; division by zero then gives
			// infinity or NaN instead of an error.
			if (IsFloating(a) || IsFloating(b))
			{
				double x = Convert.ToDouble(a, CultureInfo.InvariantCulture), y = Convert.ToDouble(b, CultureInfo.InvariantCulture);
				switch (op)
				{
					case SqlOperationType.PLUS: return x + y;
					case SqlOperationType.MINUS: return x - y;
					case SqlOperationType.MULTIPLY: return x * y;
					case SqlOperationType.DIVIDE: return x / y;
					// Every operator not listed is computed as a remainder; the same holds in the
					// decimal switch.
					default: return x % y;
				}
			}
			decimal m = Convert.ToDecimal(a, CultureInfo.InvariantCulture), n = Convert.ToDecimal(b, CultureInfo.InvariantCulture);
			decimal r;
			switch (op)
			{
				case SqlOperationType.PLUS: r = m + n; break;
				case SqlOperationType.MINUS: r = m - n; break;
				case SqlOperationType.MULTIPLY: r = m * n; break;
				// Division returns decimal even for whole operands: 7 / 2 gives 3.5, not 3.
				case SqlOperationType.DIVIDE: return m / n;
				default: r = m % n; break;
			}
			// Narrowing happens only when neither operand was decimal: int 2 * int 3 gives int 6,
			// while 2 * 3m stays decimal 6.
			bool whole = !(a is decimal) && !(b is decimal);
			if (whole && r >= long.MinValue && r <= long.MaxValue)
				return (a is long || b is long || r < int.MinValue || r > int.MaxValue) ? (object)(long)r : (int)r;
			return r;
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			// Worked out once; later calls return the cached type whatever context they pass.
			if (this.resultType == null)
			{
				ResultDataType l = this.left.GetResultDataType(context);
				ResultDataType r = this.right.GetResultDataType(context);
				// The right operand's type is taken when ShouldPromote(left, right) holds,
				// otherwise the left operand's.
				this.resultType = TypeCompatibility.ShouldPromote(l.DataType, r.DataType) ? r : l;
			}
			return this.resultType;
		}

		public override bool ResultIsConstant()
		{
			return this.left.ResultIsConstant() && this.right.ResultIsConstant();
		}
	}
}
