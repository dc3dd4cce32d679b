/*
 * Evaluates a SQL comparison between two already-obtained values. Evaluate maps each
 * ComparisonType to a helper; the NOT variants negate their positive form, and unknown types give
 * false. The equality and ordering helpers call GetValueKind to choose one representation for both
 * operands, convert both through a single static DefaultNumberConverter, and compare them in that
 * form. IN reuses AreEqual for each list element, while CONTAINS and LIKE apply only when neither
 * side is boolean, date or numeric.
 */
using System;

namespace SapHana.Metadata
{
	internal class ComparisonEvaluator
	{
		/// <summary>
		/// Shared by every instance and every call, since all helpers are static.
		/// </summary>
		private static DefaultNumberConverter converter = new DefaultNumberConverter();

		public bool Evaluate(object left, object right, EvdeFen.Sql.ComparisonType comparison)
		{
			switch (comparison)
			{
			case EvdeFen.Sql.ComparisonType.EQUAL:
				return AreEqual(left, right);
			case EvdeFen.Sql.ComparisonType.NOT_EQUAL:
				return !AreEqual(left, right);
			case EvdeFen.Sql.ComparisonType.BIGGER:
				return IsGreater(left, right, false);
			case EvdeFen.Sql.ComparisonType.BIGGER_EQUAL:
				return IsGreater(left, right, true);
			case EvdeFen.Sql.ComparisonType.SMALLER:
				return IsLess(left, right, false);
			case EvdeFen.Sql.ComparisonType.SMALLER_EQUAL:
				return IsLess(left, right, true);
			case EvdeFen.Sql.ComparisonType.IN:
				return IsIn(left, right);
			case EvdeFen.Sql.ComparisonType.NOT_IN:
				return !IsIn(left, right);
			case EvdeFen.Sql.ComparisonType.CONTAINS:
				return Contains(left, right);
			case EvdeFen.Sql.ComparisonType.LIKE:
				return IsLike(left, right);
			case EvdeFen.Sql.ComparisonType.IS:
				return IsMatch(left, right);
			case EvdeFen.Sql.ComparisonType.IS_NOT:
				return !IsMatch(left, right);
			default:
				return false;
			}
		}

		/// <summary>
		/// Picks the comparison form from the most specific operand, checked in this order: a bool
		/// on either side gives 2, the integer code, so booleans are compared as longs. Then a
		/// DateTimeValue gives 4, float, double or decimal gives 3, any integral type gives 2, and
		/// anything else, including strings and nulls, gives 1. For example, (5, 2.5) yields 3 and
		/// is compared as doubles, 5.0 against 2.5.
		/// </summary>
		private static int GetValueKind(object left, object right)
		{
			if (IsBoolean(left) || IsBoolean(right))
			{
				return 2;
			}
			if (IsDateTime(left) || IsDateTime(right))
			{
				return 4;
			}
			if (IsDecimal(left) || IsDecimal(right))
			{
				return 3;
			}
			if (IsInteger(left) || IsInteger(right))
			{
				return 2;
			}
			return 1;
		}

		private static bool IsInteger(object value)
		{
			if (!(value is sbyte) && !(value is byte) && !(value is short) && !(value is ushort) && !(value is int) && !(value is uint) && !(value is long))
			{
				return value is ulong;
			}
			return true;
		}

		private static bool IsDecimal(object value)
		{
			if (!(value is float) && !(value is double))
			{
				return value is decimal;
			}
			return true;
		}

		private static bool IsDateTime(object value)
		{
			return value is DateTimeValue;
		}

		private static bool IsBoolean(object value)
		{
			return value is bool;
		}

		private static bool AreEqual(object left, object right)
		{
			switch (GetValueKind(left, right))
			{
			case 1:
				// For kinds 1 to 3 a null right operand makes the values unequal, whatever the
				// left side is.
				if (right != null)
				{
					string a2 = converter.GetValueAsString(left, "");
					string b2 = converter.GetValueAsString(right, "");
					// String equality goes through StringUtil.fL, while the ordering helpers below
					// use string.CompareTo, which is culture-sensitive.
					return StringUtil.fL(a2, b2);
				}
				return false;
			case 2:
				if (right != null)
				{
					long valueAsLong = converter.GetValueAsLong(left, 0L);
					long valueAsLong2 = converter.GetValueAsLong(right, 0L);
					return valueAsLong == valueAsLong2;
				}
				return false;
			case 3:
				if (right != null)
				{
					double valueAsDouble = converter.GetValueAsDouble(left, 0.0);
					double valueAsDouble2 = converter.GetValueAsDouble(right, 0.0);
					// Exact double equality, so values that differ only by rounding compare
					// unequal.
					return valueAsDouble == valueAsDouble2;
				}
				return false;
			case 4:
			{
				if (right != null)
				{
					DateTimeValue valueAsRSBDateTime = converter.GetValueAsRSBDateTime(left, null);
					DateTimeValue valueAsRSBDateTime2 = converter.GetValueAsRSBDateTime(right, null);
					// Both dates are null-checked, so a null left or right value gives false; text
					// that cannot be parsed as a date still throws from the converter.
					if (valueAsRSBDateTime != null && valueAsRSBDateTime2 != null)
					{
						// Dates are compared by the long that each DateTimeValue returns from G.
						long num = valueAsRSBDateTime.G();
						long num2 = valueAsRSBDateTime2.G();
						return num == num2;
					}
					return false;
				}
				return false;
			}
			default:
				return left == right;
			}
		}

		private static bool IsGreater(object left, object right, bool orEqual)
		{
			switch (GetValueKind(left, right))
			{
			case 1:
				if (right != null)
				{
					string a2 = converter.GetValueAsString(left, "");
					string b2 = converter.GetValueAsString(right, "");
					if (!orEqual)
					{
						// Strings are ordered by string.CompareTo, so for example "b" counts as
						// greater than "abc".
						return a2.CompareTo(b2) > 0;
					}
					return a2.CompareTo(b2) >= 0;
				}
				return false;
			case 2:
				if (right != null)
				{
					long valueAsLong = converter.GetValueAsLong(left, 0L);
					long valueAsLong2 = converter.GetValueAsLong(right, 0L);
					if (!orEqual)
					{
						return valueAsLong > valueAsLong2;
					}
					return valueAsLong >= valueAsLong2;
				}
				return false;
			case 3:
				if (right != null)
				{
					double valueAsDouble = converter.GetValueAsDouble(left, 0.0);
					double valueAsDouble2 = converter.GetValueAsDouble(right, 0.0);
					if (!orEqual)
					{
						return valueAsDouble > valueAsDouble2;
					}
					return valueAsDouble >= valueAsDouble2;
				}
				return false;
			case 4:
			{
				DateTimeValue valueAsRSBDateTime = converter.GetValueAsRSBDateTime(left, null);
				DateTimeValue valueAsRSBDateTime2 = converter.GetValueAsRSBDateTime(right, null);
				// If either conversion yields null, the comparison gives false.
				if (valueAsRSBDateTime != null && valueAsRSBDateTime2 != null)
				{
					long num = valueAsRSBDateTime.G();
					long num2 = valueAsRSBDateTime2.G();
					if (!orEqual)
					{
						return num > num2;
					}
					return num >= num2;
				}
				return false;
			}
			default:
				return false;
			}
		}

		private static bool IsLess(object left, object right, bool orEqual)
		{
			switch (GetValueKind(left, right))
			{
			case 1:
				if (right != null)
				{
					string a2 = converter.GetValueAsString(left, "");
					string b2 = converter.GetValueAsString(right, "");
					if (!orEqual)
					{
						return a2.CompareTo(b2) < 0;
					}
					return a2.CompareTo(b2) <= 0;
				}
				return false;
			case 2:
				if (right != null)
				{
					long valueAsLong = converter.GetValueAsLong(left, 0L);
					long valueAsLong2 = converter.GetValueAsLong(right, 0L);
					if (!orEqual)
					{
						return valueAsLong < valueAsLong2;
					}
					return valueAsLong <= valueAsLong2;
				}
				return false;
			case 3:
				if (right != null)
				{
					double valueAsDouble = converter.GetValueAsDouble(left, 0.0);
					double valueAsDouble2 = converter.GetValueAsDouble(right, 0.0);
					if (!orEqual)
					{
						return valueAsDouble < valueAsDouble2;
					}
					return valueAsDouble <= valueAsDouble2;
				}
				return false;
			case 4:
			{
				DateTimeValue valueAsRSBDateTime = converter.GetValueAsRSBDateTime(left, null);
				DateTimeValue valueAsRSBDateTime2 = converter.GetValueAsRSBDateTime(right, null);
				if (valueAsRSBDateTime != null && valueAsRSBDateTime2 != null)
				{
					long num = valueAsRSBDateTime.G();
					long num2 = valueAsRSBDateTime2.G();
					if (!orEqual)
					{
						return num < num2;
					}
					return num <= num2;
				}
				return false;
			}
			default:
				return false;
			}
		}

		/// <summary>
		/// Substring test on the string forms, used only when GetValueKind gives 1; Contains(42,
		/// "4") has kind 2 and returns false.
		/// </summary>
		private static bool Contains(object left, object right)
		{
			if (GetValueKind(left, right) == 1)
			{
				string a2 = converter.GetValueAsString(left, "");
				string b2 = converter.GetValueAsString(right, "");
				return a2.Contains(b2);
			}
			return false;
		}

		/// <summary>
		/// Matches the left string against the right pattern after the pattern passes through
		/// StringUtil.aYI. As with Contains, any boolean, date or numeric operand makes the result
		/// false.
		/// </summary>
		private static bool IsLike(object left, object right)
		{
			if (GetValueKind(left, right) == 1)
			{
				string a2 = converter.GetValueAsString(left, "");
				string b2 = converter.GetValueAsString(right, "");
				return WildcardMatcher.A(a2, StringUtil.aYI(b2));
			}
			return false;
		}

		/// <summary>
		/// Requires the right operand to be an object array, and each element is compared with
		/// AreEqual, so the kind is chosen per element. IsIn(3, {1L, 3.0}) checks 1L as longs, then
		/// 3.0 as doubles, and returns true. A non-array right gives false, so NOT_IN then gives
		/// true.
		/// </summary>
		private static bool IsIn(object left, object right)
		{
			if (right is object[])
			{
				object[] array = (object[])right;
				foreach (object b2 in array)
				{
					if (AreEqual(left, b2))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Handles IS and IS NOT. A null right is true only for a null left, a boolean right
		/// compares both sides as booleans through the converter, and any other right gives false.
		/// </summary>
		private static bool IsMatch(object left, object right)
		{
			if (right == null)
			{
				return left == null;
			}
			if (right is bool)
			{
				bool valueAsBoolean = converter.GetValueAsBoolean(left, false);
				bool valueAsBoolean2 = converter.GetValueAsBoolean(right, false);
				return valueAsBoolean == valueAsBoolean2;
			}
			return false;
		}
	}
}
