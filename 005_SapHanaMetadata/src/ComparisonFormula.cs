/*
 * Evaluate computes the left operand first and then takes one of two paths: the list path when the
 * second constructor supplied a list, or the binary path that evaluates the right operand and
 * switches on the operator. Both paths use Compare, which is internal static so other formulas can
 * share it; LIKE goes through a regular expression built from the pattern.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// left op right, or left [NOT] IN (list). The result is true, false or null (unknown) as in
	/// SQL: a null operand gives null except for IS and IS NOT. Numbers compare by value, text
	/// ordinally, other values through IComparable.
	/// </summary>
	internal sealed class ComparisonFormula : FormulaBase
	{
		private static readonly ResultDataType BooleanType = new ResultDataType(3, 1, 1, 0);
		private readonly IFormula left;
		private readonly ComparisonType op;
		private readonly IFormula right;
		/// <summary>
		/// Only the list constructor sets this; Evaluate treats a non-null list as the IN form and
		/// never reads right then.
		/// </summary>
		private readonly ItemList3<IFormula> list;

		public ComparisonFormula(IFormula left, ComparisonType op, IFormula right)
		{
			this.left = left;
			this.op = op;
			this.right = right;
		}

		public ComparisonFormula(IFormula left, ComparisonType op, ItemList3<IFormula> list)
		{
			this.left = left;
			this.op = op;
			this.list = list;
		}

		/// <summary>
		/// Mixed numbers widen: a double on either side compares as doubles, otherwise as decimals,
		/// so int 2 against long 10 gives -1; a string against anything compares both as text, so
		/// 10 against "9" is negative.
		/// </summary>
		internal static int Compare(object a, object b)
		{
			if (OperationFormula.IsNumber(a) && OperationFormula.IsNumber(b))
			{
				if (OperationFormula.IsFloating(a) || OperationFormula.IsFloating(b))
					return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
				return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
			}
			if (a is string || b is string)
				return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
			return ((IComparable)a).CompareTo(b);
		}

		private static bool Like(string text, string pattern)
		{
			// Escaping first keeps other regex characters literal; '%' and '_' survive Escape, so
			// "a%_" becomes ^a.*.$ and matches "abc", with Singleline letting '.' cross newlines.
			string regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
			return Regex.IsMatch(text, regex, RegexOptions.Singleline);
		}

		public override object Evaluate(FormulaEvaluationContext context, IResultSet rset)
		{
			object a = this.left.Evaluate(context, rset);
			if (this.op == ComparisonType.FALSE) return false;
			if (this.list != null)
			{
				// A match returns at once, while a null item only marks the result unknown: 2 IN
				// (1, NULL) gives null, but 1 IN (1, NULL) gives true.
				if (a == null) return null;
				bool unknown = false;
				using (CollectionEnumerator<IFormula> items = this.list.Iterator())
				{
					while (items.MoveNext())
					{
						object item = items.Current.Evaluate(context, rset);
						if (item == null) unknown = true;
						else if (Compare(a, item) == 0) return this.op != ComparisonType.NOT_IN;
					}
				}
				return unknown ? null : this.op == ComparisonType.NOT_IN;
			}
			object b = this.right.Evaluate(context, rset);
			// A null left with a non-null right gives false here, not null.
			if (this.op == ComparisonType.IS) return b == null ? a == null : a != null && Compare(a, b) == 0;
			if (this.op == ComparisonType.IS_NOT) return b == null ? a != null : a == null || Compare(a, b) != 0;
			if (a == null || b == null) return null;
			switch (this.op)
			{
				case ComparisonType.EQUAL:
				// In the binary form CONTAINS and IN act as plain equality.
				case ComparisonType.CONTAINS:
				case ComparisonType.IN: return Compare(a, b) == 0;
				case ComparisonType.NOT_EQUAL:
				case ComparisonType.NOT_IN: return Compare(a, b) != 0;
				case ComparisonType.BIGGER: return Compare(a, b) > 0;
				case ComparisonType.BIGGER_EQUAL: return Compare(a, b) >= 0;
				case ComparisonType.SMALLER: return Compare(a, b) < 0;
				case ComparisonType.SMALLER_EQUAL: return Compare(a, b) <= 0;
				case ComparisonType.LIKE: return Like(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
				default: throw new NotSupportedException("Comparison " + this.op + " is not supported in a formula.");
			}
		}

		public override ResultDataType GetResultDataType(FormulaEvaluationContext context)
		{
			return BooleanType;
		}
	}
}
