/*
 * Holds one scalar value with a type tag, and does arithmetic, comparison and conversion between
 * pairs of such values. Each stored object is classified into one of the fourteen DataType tags. A
 * static 14 by 14 table of shared operation objects, indexed by the left operand's ordinal and the
 * right operand's (or target's) ordinal, decides how two values are summed, subtracted, compared
 * or converted. Null operands are settled before the table is consulted. Mixed-type entries widen
 * the narrower side or parse a string side, and many pass the parsed result back to that operand
 * through WriteBack. Entries for the opposite order of a pair reuse the same logic by swapping the
 * operands and negating the result.
 */
using System;
using System.Globalization;
using System.Security;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Reflection;
using System.Resources;

namespace SapHana.Metadata
{
    /// <summary>
    /// Base for value holders. Subclasses supply GetTypeCode and may override the virtual accessors
    /// and WriteBack, while the type tag, the null ordering and the table dispatch are all kept
    /// here.
    /// </summary>
    internal abstract class ValueBase : IValue
    {
        /// <summary>
        /// Code supplied by each subclass. The date operations that parse a string pass the date
        /// operand's code to the date parser as its second argument, so a subclass's answer here
        /// changes how string literals compared with it are parsed.
        /// </summary>
        public abstract int GetTypeCode();

        /// <summary>
        /// Raw stored object. Null makes IsNull true, and CompareValue, Add, Subtract, Divide and
        /// ConvertTo all test that before touching the operation table.
        /// </summary>
        private object currentValue = null;
        /// <summary>
        /// Tag derived from currentValue by StoreValue. Its ordinal is used directly as a row or
        /// column index into Operations, so it must always change together with currentValue and
        /// never be set on its own.
        /// </summary>
        private DataType dataType;

        /// <summary>
        /// The flag c matters only to Normalize, where it decides whether a date-time value is
        /// narrowed to a time value before being stored.
        /// </summary>
        protected ValueBase(object b, bool c)
        {
            // Normalization runs only in this constructor and not in SetValue. A raw DateTime must
            // therefore come in through here to be wrapped as a DateTimeValue and tagged DateType.
            b = Normalize(b, c);
            StoreValue(b);
        }

        /// <summary>
        /// Turns a raw DateTime into a DateTimeValue, and narrows a DateTimeValue to a TimeValue
        /// when asked. Any other object is returned unchanged.
        /// </summary>
        private static object Normalize(object b, bool c)
        {
            // Everything that is not already a DateTimeValue leaves from this branch. A DateTime
            // is wrapped so that GetDataType can recognise it, and any other object passes through
            // unchanged.
            if (!(b is DateTimeValue))
            {
                if (b is DateTime) return new DateTimeValue((DateTime)b); else return b;
            }
            DateTimeValue dt = (DateTimeValue)b;
            // A DateTimeValue becomes a TimeValue only when the flag is set and vw() returns 2.
            // Otherwise the DateTimeValue is kept as it is.
            if ((c && dt.vw() == 2)) return ToTime(dt); else return dt;
        }

        /// <summary>
        /// Builds a TimeValue from four values read off the DateTimeValue. Normalize,
        /// TimeLiteralOperation and DateToTimeOperation all use it, so a change here alters how
        /// dates compare with times as well as how values are stored.
        /// </summary>
        private static TimeValue ToTime(DateTimeValue b)
        {
            return TimeValue.A(b.vU(), b.vq(), b.vY(), b.vM());
        }

        /// <summary>
        /// Produces a readable type name for error messages by testing the value's ordinal against
        /// each named tag in turn. NullType and anything else unmatched fall through to the CLR
        /// type name of the stored object.
        /// </summary>
        private static string GetTypeName(IValue b)
        {
            int n = b.GetDataTypeOrdinal();
            if (n == DataType.ByteType.GetOrdinal()) return "byte";
            if (n == DataType.ShortType.GetOrdinal()) return "short";
            if (n == DataType.IntegerType.GetOrdinal()) return "integer";
            if (n == DataType.LongType.GetOrdinal()) return "long";
            if (n == DataType.FloatType.GetOrdinal()) return "float";
            if (n == DataType.DoubleType.GetOrdinal()) return "double";
            if (n == DataType.StringType.GetOrdinal()) return "string";
            if (n == DataType.BooleanType.GetOrdinal()) return "boolean";
            if (n == DataType.DateType.GetOrdinal()) return "date";
            if (n == DataType.DecimalType.GetOrdinal()) return "decimal";
            if (n == DataType.BinaryType.GetOrdinal()) return "binary";
            if (n == DataType.TimeType.GetOrdinal()) return "time";
            if (n == DataType.GuidType.GetOrdinal()) return "uuid";
            // Reached for NullType, which also covers objects of unlisted CLR types such as char,
            // so the message shows their real type, for example System.Char.
            return b.GetValue().GetType().ToString();
        }

        /// <summary>
        /// Retags before storing, so after any construction or SetValue the tag and the object
        /// always describe the same value.
        /// </summary>
        private void StoreValue(object b)
        {
            dataType = GetDataType(b);
            currentValue = b;
        }

        /// <summary>
        /// The ordinal is the index into Operations that CompareValue, Add, Subtract and ConvertTo
        /// read for this operand.
        /// </summary>
        public int GetDataTypeOrdinal()
        {
            return dataType.GetOrdinal();
        }

        public virtual object GetValue()
        {
            return currentValue;
        }

        /// <summary>
        /// Replaces the value and retags it without normalizing. A value of a type GetDataType does
        /// not list, a raw DateTime included, is tagged NullType even though IsNull stays false for
        /// it.
        /// </summary>
        public virtual void SetValue(object b)
        {
            StoreValue(b);
        }

        /// <summary>
        /// Hook through which the pair operations hand back the typed value they parsed or
        /// converted from this operand, for example an Int32 parsed from "42". The base class
        /// ignores it, so only subclasses that override it keep the result.
        /// </summary>
        public virtual void WriteBack(object b)
        {
        }

        /// <summary>
        /// Folds a 64-bit value into 32 bits by XOR of its high and low halves. For
        /// 0x0000000100000002 the high half is 1 and the low half is 2, giving 1 ^ 2 = 3.
        /// </summary>
        private static int HashLong(long b)
        {
            return (((int)(b >> 32)) ^ (int)b);
        }

        public override int GetHashCode()
        {
            // Null values hash to -1. Date-time values hash their G() value through HashLong
            // instead of the object's own hash, matching DateOperation, which also compares them
            // by G(). Every other value uses the stored object's own hash.
            if (!(IsNull())) { if (!(currentValue is DateTimeValue)) return currentValue.GetHashCode(); else return HashLong(((DateTimeValue)currentValue).G()); } else return -1;
        }

        /// <summary>
        /// Equality is defined by the table comparison. Two nulls are equal, and mixed types can be
        /// equal: Int32 5 and Int64 5 give 0 through IntLongOperation. It throws wherever
        /// CompareValue throws.
        /// </summary>
        public virtual bool IsEqualTo(IValue b, IExecutionContext c)
        {
            return CompareValue(b, c) == 0;
        }

        public virtual bool IsNull()
        {
            return currentValue == null;
        }

        /// <summary>
        /// Orders nulls before every non-null value. Null against null is 0, non-null against null
        /// is Int32.MaxValue, and null against non-null is -Int32.MaxValue. Non-null pairs are
        /// decided by the table entry at this value's row and the other value's column.
        /// </summary>
        public virtual int CompareValue(IValue b, IExecutionContext c)
        {
            try
            {
                // A null reference argument is treated the same as a null-valued one, so b is
                // never dereferenced on the null path.
                return (b == null || b.IsNull())
                ? (IsNull() ? 0 : Int32.MaxValue)
                : ((IsNull()) ? (-Int32.MaxValue) : Operations[GetDataTypeOrdinal()][b.GetDataTypeOrdinal()].Compare(this, b, c));
            }
            catch (System.Exception e)
            {
                // Every failure from the pair operation is rethrown with both type names, the
                // other operand's first, and the original kept as the inner exception. This covers
                // bad casts, parse errors and the incompatible-type error from ObjectOperation.
                string t1 = GetTypeName(this);
                string t2 = GetTypeName(b);
                throw new System.Exception("Cannot compare data type of " + t2 + " to " + t1 + " [" + e.Message + "]", e);
            }
        }

        /// <summary>
        /// Maps a CLR object to its tag. The listed types are disjoint, so the order of the tests
        /// does not change the result. A raw DateTime, a char or any other unlisted type falls
        /// through to NullType, whose row and column in Operations hold only ObjectOperation.
        /// </summary>
        private static DataType GetDataType(object b)
        {
            if (b == null) return DataType.NullType;
            if (b is System.Int64) return DataType.LongType;
            if (b is System.Int32) return DataType.IntegerType;
            if (b is System.Double) return DataType.DoubleType;
            if (b is System.Single) return DataType.FloatType;
            if (b is System.Boolean) return DataType.BooleanType;
            if (b is System.String) return DataType.StringType;
            if (b is DateTimeValue) return DataType.DateType;
            if (b is System.Int16) return DataType.ShortType;
            if (b is System.Byte) return DataType.ByteType;
            if (b is System.Decimal) return DataType.DecimalType;
            if (b is System.Byte[]) return DataType.BinaryType;
            if (b is TimeValue) return DataType.TimeType;
            if (b is System.Guid) return DataType.GuidType;
            return DataType.NullType;
        }

        /// <summary>
        /// Returns a null value if either side is null. Otherwise the pair's Sum decides the result
        /// type: byte plus byte yields an Int32 (200 + 100 = 300, with no wrap at 255). Pairs
        /// without arithmetic return null from Sum, and a numeric or string value paired with a
        /// boolean throws.
        /// </summary>
        public static IValue Add(IValue b, IValue c, IExecutionContext f)
        {
            return (b.IsNull() || c.IsNull())
            ? new ScalarValue(null)
            : new ScalarValue(Operations[b.GetDataTypeOrdinal()][c.GetDataTypeOrdinal()].Sum(b, c, f));
        }

        /// <summary>
        /// Same null rule as Add. Numeric pairs return a real difference. Date, time, binary, guid,
        /// string-string and fallback pairs return their comparison result from Difference instead,
        /// so subtracting two dates yields -1, 0 or 1.
        /// </summary>
        public static IValue Subtract(IValue b, IValue c, IExecutionContext f)
        {
            return (b.IsNull() || c.IsNull())
            ? new ScalarValue(null)
            : new ScalarValue(Operations[b.GetDataTypeOrdinal()][c.GetDataTypeOrdinal()].Difference(b, c, f));
        }

        /// <summary>
        /// Divides a value by a count. The result is a double except for decimal, which stays
        /// decimal: Int32 7 over 2 gives 3.5, and decimal 7 over 2 gives 3.5m. A null operand, a
        /// zero divisor or a non-numeric value returns ConstantValue.Null rather than throwing.
        /// </summary>
        public static IValue Divide(IValue b, long ptr)
        {
            if ((b == null || b.IsNull() || ptr == 0)) return ConstantValue.Null;
            Object value = b.GetValue();
            // Integer types are divided as doubles, so no result is truncated; float is widened to
            // double before dividing.
            if (value is System.Single) return new ScalarValue((double)((float)value) / ptr); else
                if ((value is System.Double)) return new ScalarValue((double)value / ptr); else
                if ((value is System.Int16)) return new ScalarValue((Int16)value / (double)ptr); else
                if ((value is System.Int32)) return new ScalarValue((Int32)value / (double)ptr); else
                if ((value is System.Int64)) return new ScalarValue((Int64)value / (double)ptr); else
                if ((value is System.Byte)) return new ScalarValue((byte)value / (double)ptr); else
                if ((value is System.Decimal)) return new ScalarValue((decimal)value / ptr); else
                return ConstantValue.Null;
        }

        /// <summary>
        /// Picks a shared default value for a numeric code. The codes are compared literally, code
        /// 2 depends on c.cp(), several codes share one entry, and any code not listed gives
        /// NullValue. The returned objects are the same instances for every caller.
        /// </summary>
        public static IValue GetZeroValue(int b, IExecutionContext c)
        {
            if (b == 2)
            {
                // The only branch that consults the execution context; the choice is made fresh on
                // each call.
                return c.cp() ? DefaultValues.ZeroTime : DefaultValues.ZeroByte;
            }
            else if (b == 16)
            {
                return DefaultValues.EmptyString;
            }
            else if (b == 11)
            {
                return DefaultValues.ZeroInt;
            }
            else if (b == 12)
            {
                return DefaultValues.ZeroLong;
            }
            else if (b == 10)
            {
                return DefaultValues.ZeroShort;
            }
            else if (b == 3)
            {
                return DefaultValues.FalseValue;
            }
            else if (b == 15)
            {
                return DefaultValues.ZeroFloat;
            }
            else if (b == 8)
            {
                return DefaultValues.ZeroDouble;
            }
            else if (b == 7 || b == 21)
            {
                // Two codes lead to the same decimal zero.
                return DefaultValues.ZeroDecimal;
            }
            else if (b == 6)
            {
                // CurrentDateTime was captured once, during DefaultValues' static initialization,
                // so this branch returns that instant and not the time of the call.
                return DefaultValues.CurrentDateTime;
            }
            else if (b == 5)
            {
                return DefaultValues.CurrentDateTime;
            }
            else if (b == 17)
            {
                return DefaultValues.CurrentDateTime;
            }
            else if (b == 1)
            {
                return DefaultValues.EmptyBinary;
            }
            else
            {
                // NullValue holds null, so CastTo with an unlisted code converts into the NullType
                // column, where every row holds ObjectOperation and the value comes back
                // unchanged.
                return DefaultValues.NullValue;
            }
        }

        /// <summary>
        /// Converts b to the type whose ordinal is ptr, using the table entry at b's row and column
        /// ptr, and passes aspr through to the operation as its code. A null or null-valued input
        /// is returned as is. Many entries return b unchanged, so the result does not always carry
        /// the target type.
        /// </summary>
        public static IValue ConvertTo(IValue b, int ptr, int aspr, IExecutionContext k)
        {
            try
            {
                // ptr is used directly as a column index, so it must lie between 0 and 13.
                return (b == null || b.IsNull())
                ? b
                : Operations[b.GetDataTypeOrdinal()][ptr].ConvertValue(b, aspr, k);
            }
            catch (System.Exception e)
            {
                // Failures are rethrown naming only the source type, with the original as the
                // inner exception.
                string t1 = GetTypeName(b);
                throw new System.Exception("Cannot convert value of type " + t1 + " [" + e.Message + "]", e);
            }
        }

        /// <summary>
        /// Uses the default value for code ptr only to find the target ordinal, then converts with
        /// ptr as the code. Trace: code 12 selects ZeroLong, whose tag is LongType with ordinal 3,
        /// so an Int32 source goes through row 2, column 3, IntLongOperation, and comes back as an
        /// Int64.
        /// </summary>
        public static IValue CastTo(IValue b, int ptr, IExecutionContext aspr)
        {
            return ConvertTo(b, GetZeroValue(ptr, aspr).GetDataTypeOrdinal(), ptr, aspr);
        }

        /// <summary>
        /// Rows are the left operand's ordinal and columns are the right operand's or the
        /// conversion target's, both in DataType declaration order: byte, short, integer, long,
        /// float, double, string, boolean, date, decimal, binary, time, guid, null. A class derived
        /// from the opposite pair's class, such as ShortByteReversed at the short row and byte
        /// column, swaps the operands and negates. ObjectOperation fills every pair without typed
        /// logic. The boolean row has no boolean-boolean entry, so two booleans are ordered by
        /// Boolean.CompareTo, false before true.
        /// </summary>
        private static ValueOperation[][] Operations = new ValueOperation[][]
        {
new ValueOperation [] { ByteOperation.SharedByteOperation, ByteShortOperation.SharedByteShortOperation, ByteIntOperation.SharedByteIntOperation, ByteLongOperation.SharedByteLongOperation, ByteFloatOperation.SharedByteFloatOperation, ByteDoubleOperation.SharedByteDoubleOperation, ParsedByteOperation.SharedParsedByteOperation, ByteBooleanOperation.SharedByteBooleanOperation, ObjectOperation.SharedObjectOperation, ByteDecimalReversed.SharedByteDecimalReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { ShortByteReversed.SharedShortByteReversed, ShortOperation.SharedShortOperation, ShortIntOperation.SharedShortIntOperation, ShortLongOperation.SharedShortLongOperation, ShortFloatOperation.SharedShortFloatOperation, ShortDoubleOperation.SharedShortDoubleOperation, ParsedShortOperation.SharedParsedShortOperation, ShortBooleanOperation.SharedShortBooleanOperation, ObjectOperation.SharedObjectOperation, ShortDecimalReversed.SharedShortDecimalReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { IntByteReversed.SharedIntByteReversed, ShortIntReversed.SharedShortIntReversed, IntOperation.SharedIntOperation, IntLongOperation.SharedIntLongOperation, IntFloatOperation.SharedIntFloatOperation, IntDoubleOperation.SharedIntDoubleOperation, ParsedIntOperation.SharedParsedIntOperation, IntBooleanOperation.SharedIntBooleanOperation, ObjectOperation.SharedObjectOperation, IntDecimalReversed.SharedIntDecimalReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { LongByteReversed.SharedLongByteReversed, ShortLongReversed.SharedShortLongReversed, IntLongReversed.SharedIntLongReversed, LongOperation.SharedLongOperation, LongFloatOperation.SharedLongFloatOperation, LongDoubleOperation.SharedLongDoubleOperation, ParsedLongOperation.SharedParsedLongOperation, LongBooleanOperation.SharedLongBooleanOperation, ObjectOperation.SharedObjectOperation, LongDecimalReversed.SharedLongDecimalReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { FloatByteReversed.SharedFloatByteReversed, FloatShortReversed.SharedFloatShortReversed, FloatIntReversed.SharedFloatIntReversed, FloatLongReversed.SharedFloatLongReversed, FloatOperation.SharedFloatOperation, DoubleFloatReversed.SharedDoubleFloatReversed, ParsedFloatOperation.SharedParsedFloatOperation, FloatBooleanOperation.SharedFloatBooleanOperation, ObjectOperation.SharedObjectOperation, FloatDecimalReversed.SharedFloatDecimalReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { DoubleByteReversed.SharedDoubleByteReversed, DoubleShortReversed.SharedDoubleShortReversed, DoubleIntReversed.SharedDoubleIntReversed, DoubleLongReversed.SharedDoubleLongReversed, DoubleFloatOperation.SharedDoubleFloatOperation, DoubleOperation.SharedDoubleOperation, ParsedDoubleOperation.SharedParsedDoubleOperation, DoubleBooleanOperation.SharedDoubleBooleanOperation, ObjectOperation.SharedObjectOperation, DoubleDecimalReversed.SharedDoubleDecimalReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { ParsedByteReversed.SharedParsedByteReversed, ParsedShortReversed.SharedParsedShortReversed, ParsedIntReversed.SharedParsedIntReversed, ParsedLongReversed.SharedParsedLongReversed, ParsedFloatReversed.SharedParsedFloatReversed, ParsedDoubleReversed.SharedParsedDoubleReversed, StringOperation.SharedStringOperation, StringBooleanOperation.SharedStringBooleanOperation, DateLiteralOperation.SharedDateLiteralOperation, ParsedDecimalReversed.SharedParsedDecimalReversed, ObjectOperation.SharedObjectOperation, TimeLiteralReversed.SharedTimeLiteralReversed, GuidLiteralOperation.SharedGuidLiteralOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { ByteBooleanReversed.SharedByteBooleanReversed, ShortBooleanReversed.SharedShortBooleanReversed, IntBooleanReversed.SharedIntBooleanReversed, LongBooleanReversed.SharedLongBooleanReversed, FloatBooleanReversed.SharedFloatBooleanReversed, DoubleBooleanReversed.SharedDoubleBooleanReversed, StringBooleanReversed.SharedStringBooleanReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, DecimalBooleanReversed.SharedDecimalBooleanReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, DateReverseOperation.SharedDateReverseOperation, ObjectOperation.SharedObjectOperation, DateOperation.SharedDateOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, TimeDateReversed.SharedTimeDateReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { DecimalByteOperation.SharedDecimalByteOperation, DecimalShortOperation.SharedDecimalShortOperation, DecimalIntOperation.SharedDecimalIntOperation, DecimalLongOperation.SharedDecimalLongOperation, DecimalFloatOperation.SharedDecimalFloatOperation, DecimalDoubleOperation.SharedDecimalDoubleOperation, ParsedDecimalOperation.SharedParsedDecimalOperation, DecimalBooleanOperation.SharedDecimalBooleanOperation, ObjectOperation.SharedObjectOperation, DecimalOperation.SharedDecimalOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, BinaryOperation.SharedBinaryOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, TimeLiteralOperation.SharedTimeLiteralOperation, ObjectOperation.SharedObjectOperation, DateToTimeOperation.SharedDateToTimeOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, TimeOperation.SharedTimeOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, GuidReversed.SharedGuidReversed, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, GuidOperation.SharedGuidOperation, ObjectOperation.SharedObjectOperation }
, new ValueOperation [] { ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation, ObjectOperation.SharedObjectOperation }
        };

        /// <summary>
        /// Contract for one ordered pair of types. b1 is always the row-type operand and b2 the
        /// column-type one. ConvertValue turns b1 toward the column type, with p passed through
        /// from ConvertTo. Every implementation holds no instance state, so a single shared
        /// instance serves all values.
        /// </summary>
        private abstract class ValueOperation
        {
            public ValueOperation()
            {
            }

            public abstract Object Sum(IValue b1, IValue b2, IExecutionContext a);
            public abstract Object Difference(IValue b1, IValue b2, IExecutionContext a);
            public abstract int Compare(IValue b1, IValue b2, IExecutionContext a);
            public abstract IValue ConvertValue(IValue b1, int p, IExecutionContext a);
        }

        /// <summary>
        /// Fallback for pairs without typed logic. Sum yields null, Difference and Compare both
        /// order the raw objects, and ConvertValue leaves the value untouched.
        /// </summary>
        private class ObjectOperation : ValueOperation
        {
            public ObjectOperation()
            {
            }

            public static ObjectOperation SharedObjectOperation = new ObjectOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return null;
            }

            /// <summary>
            /// Orders two raw objects. The operands are never null here, because every caller in
            /// this document filters null values first.
            /// </summary>
            private int CompareObjects(IValue b1, IValue b2)
            {
                Object j1 = b1.GetValue();
                Object j2 = b2.GetValue();
                Type tj1 = j1.GetType();
                Type tj2 = j2.GetType();
                // One runtime type must be assignable from the other. A byte against a
                // DateTimeValue throws here, while two chars, both tagged NullType, pass.
                if (!(tj1.IsAssignableFrom(tj2)) && !(tj2.IsAssignableFrom(tj1)))
                {
                    throw new System.Exception(
                        "Impossible to cast type of " + GetTypeName(b1) +
                        " to " + GetTypeName(b2) +
                        " for value '" + j1.ToString() + "'");
                }
                // Two IComparable objects use CompareTo; for example, 'a' against 'b' gives a
                // negative result. Otherwise the hash difference gives only an arbitrary order,
                // and two unequal objects with equal hashes compare as 0.
                if (j1 is IComparable && j2 is IComparable)
                {
                    return ((IComparable)j1).CompareTo(j2);
                }
                else
                {
                    return j1.GetHashCode() - j2.GetHashCode();
                }
            }

            /// <summary>
            /// Difference is the ordering, not a distance, which is why Subtract on fallback pairs
            /// returns a sign-like number.
            /// </summary>
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return CompareObjects(b1, b2); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return CompareObjects(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Compares two DateTimeValues by their G() values. Difference returns the same -1, 0 or 1,
        /// and Sum, inherited from ObjectOperation, returns null.
        /// </summary>
        private class DateOperation : ObjectOperation
        {
            public DateOperation()
            {
            }

            public static DateOperation SharedDateOperation = new DateOperation();
            /// <summary>
            /// 864000000000 is 24 × 60 × 60 × 10,000,000, the number of 100-nanosecond ticks in a
            /// day.
            /// </summary>
            private static long TicksPerDay = 864000000000L;

            /// <summary>
            /// When useDatabasePrecision is set (c.cI() at every call site), each value is cut down
            /// to a whole multiple of TicksPerDay, so only the day matters: 10:00 and 18:00 on the
            /// same day compare as 0. The result is always -1, 0 or 1, never a tick difference.
            /// </summary>
            protected int CompareDates(DateTimeValue b1, DateTimeValue b2, bool useDatabasePrecision)
            {
                long leftTicks = b1.G();
                long rightTicks = b2.G();
                if (useDatabasePrecision)
                {
                    leftTicks = leftTicks - (leftTicks % TicksPerDay);
                    rightTicks = rightTicks - (rightTicks % TicksPerDay);
                }
                if (leftTicks != rightTicks)
                {
                    return (leftTicks <= rightTicks ? -1 : 1);
                }
                return 0;
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return CompareDates((DateTimeValue)b1.GetValue(), (DateTimeValue)b2.GetValue(), a.cI()); }

            protected DateTimeValue ParseDate(IValue b, int ptr, IExecutionContext c)
            {
                string text = Convert.ToString(b.GetValue());
                DateTimeValue parsed = c.cI() ?
                    c.Sx(true).@if(text) :
                    (DateTimeValue)c.Sx(true).B(text, ptr, 0);
                if (parsed == null) throw new System.Exception("Wrong date/time/timestamp literal.");
                return parsed;
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext c)
            {
                DateTimeValue dt1 = (DateTimeValue)b1.GetValue();
                DateTimeValue dt2 = (DateTimeValue)b2.GetValue();
                return CompareDates(dt1, dt2, c.cI());
            }
        }

        /// <summary>
        /// A string on the left against a date on the right. The string is parsed using the date
        /// operand's GetTypeCode, written back into the string operand, and then compared under the
        /// same day-precision rule as two dates.
        /// </summary>
        private sealed class DateLiteralOperation : DateOperation
        {
            public DateLiteralOperation()
            {
            }

            public static DateLiteralOperation SharedDateLiteralOperation = new DateLiteralOperation();

            public override int Compare(IValue b1, IValue b2, IExecutionContext c)
            {
                // Parsing happens on every comparison, because the parsed value only survives if
                // the operand's WriteBack keeps it.
                DateTimeValue dt1 = this.ParseDate(b1, b2.GetTypeCode(), c);
                DateTimeValue dt2 = (DateTimeValue)b2.GetValue();
                b1.WriteBack(dt1);
                return this.CompareDates(dt1, dt2, c.cI());
            }

            /// <summary>
            /// Converts a string to a date, using the code p supplied by ConvertTo or CastTo as the
            /// parser's argument.
            /// </summary>
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(this.ParseDate(b1, p, a));
            }
        }

        /// <summary>
        /// Mirror of DateLiteralOperation for a date on the left and a string on the right. Only
        /// the right side is parsed and written back, and the date on the left is read directly.
        /// </summary>
        private sealed class DateReverseOperation : DateOperation
        {
            public DateReverseOperation()
            {
            }

            public static DateReverseOperation SharedDateReverseOperation = new DateReverseOperation();

            public override int Compare(IValue b1, IValue b2, IExecutionContext c)
            {
                DateTimeValue dt1 = (DateTimeValue)b1.GetValue();
                DateTimeValue dt2 = this.ParseDate(b2, b1.GetTypeCode(), c);
                b2.WriteBack(dt2);
                return this.CompareDates(dt1, dt2, c.cI());
            }

            /// <summary>
            /// Converting a date into the string column leaves the date value as it is; no text is
            /// produced.
            /// </summary>
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return b1;
            }
        }

        /// <summary>
        /// String pair. Sum concatenates, and Compare picks between StringHelper.L and
        /// StringHelper.v according to a.cx(). Difference, inherited from ObjectOperation, orders
        /// with String.CompareTo whatever that flag says.
        /// </summary>
        private sealed class StringOperation : ObjectOperation
        {
            public StringOperation()
            {
            }

            public static StringOperation SharedStringOperation = new StringOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                // Both values must really be strings; the casts throw for anything else.
                return (String)(b1.GetValue()) + (String)(b2.GetValue());
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                return a.cx() ?
                    StringHelper.L((string)b1.GetValue(), (string)b2.GetValue()) :
                    StringHelper.v((string)b1.GetValue(), (string)b2.GetValue());
            }

            /// <summary>
            /// Converting into the string column goes through Convert.ToString. When cx() is set
            /// the text is lowercased with the current culture, the same flag that chooses the
            /// comparison helper.
            /// </summary>
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                string text = Convert.ToString(b1.GetValue());
                return new ScalarValue(a.cx() ? text.ToLower() : text);
            }
        }

        /// <summary>
        /// Short with float. The short is widened to float for every operation, so Sum and
        /// Difference return a float.
        /// </summary>
        private class ShortFloatOperation : ValueOperation
        {
            public ShortFloatOperation()
            {
            }

            public static ShortFloatOperation SharedShortFloatOperation = new ShortFloatOperation();

            private float Minus(IValue b1, IValue b2) { return (Int16)b1.GetValue() - (float)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int16)b1.GetValue() + (float)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }

            /// <summary>
            /// Uses explicit tests rather than subtraction, so the result is -1, 0 or 1. A NaN on
            /// either side makes left != right true and left &gt; right false, so NaN compares as
            /// less, even against itself.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                float left = (Int16)b1.GetValue();
                float right = (float)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            /// <summary>
            /// Produces a float that holds exactly the same integer value, since every Int16 fits a
            /// float's mantissa.
            /// </summary>
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((float)((Int16)b1.GetValue())); }
        }

        /// <summary>
        /// Int32 with float. The int is converted to float, which holds only 24 bits of mantissa,
        /// so 16777217 becomes 16777216f and compares equal to 16777216f.
        /// </summary>
        private class IntFloatOperation : ValueOperation
        {
            public IntFloatOperation()
            {
            }

            public static IntFloatOperation SharedIntFloatOperation = new IntFloatOperation();

            private float Minus(IValue b1, IValue b2) { return (Int32)b1.GetValue() - (float)b2.GetValue(); }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int32)b1.GetValue() + (float)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                float left = (Int32)b1.GetValue();
                float right = (float)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((float)((Int32)b1.GetValue())); }
        }

        /// <summary>
        /// Short with double. The widening is exact, so Compare sees the short's true value, and
        /// the results of Sum and Difference are doubles.
        /// </summary>
        private class ShortDoubleOperation : ValueOperation
        {
            public ShortDoubleOperation()
            {
            }

            public static ShortDoubleOperation SharedShortDoubleOperation = new ShortDoubleOperation();

            private double Minus(IValue b1, IValue b2) { return (Int16)b1.GetValue() - (double)b2.GetValue(); }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int16)b1.GetValue() + (double)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                double left = (Int16)b1.GetValue();
                double right = (double)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((double)((Int16)b1.GetValue())); }
        }

        /// <summary>
        /// Int32 with double. Every Int32 fits a double exactly, unlike the float variant, so
        /// comparisons keep full integer precision.
        /// </summary>
        private class IntDoubleOperation : ValueOperation
        {
            public IntDoubleOperation()
            {
            }

            public static IntDoubleOperation SharedIntDoubleOperation = new IntDoubleOperation();

            private double Minus(IValue b1, IValue b2) { return (Int32)b1.GetValue() - (double)b2.GetValue(); }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int32)b1.GetValue() + (double)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                double left = (Int32)b1.GetValue();
                double right = (double)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((double)((Int32)b1.GetValue())); }
        }

        /// <summary>
        /// Base for numeric-or-string against boolean pairs. Arithmetic is not defined for them, so
        /// Sum and Difference throw; subclasses supply only Compare and ConvertValue.
        /// </summary>
        private abstract class BooleanOperation : ValueOperation
        {
            /// <summary>
            /// The message names b1's type first and shows b1's value, which is why
            /// StringBooleanOperation reuses Difference to report unparsable text.
            /// </summary>
            private void ThrowCastError(IValue b1, IValue b2)
            {
                string q1 = GetTypeName(b1);
                string q2 = GetTypeName(b2);
                throw new System.Exception(
                    "Cannot cast data type of " + q1 +
                    " to " + q2 +
                    " for value '" + b1.GetValue().ToString() + "'");
            }

            public BooleanOperation()
            {
            }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                ThrowCastError(b1, b2);
                // Never reached, because ThrowCastError always throws.
                return null;
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                ThrowCastError(b1, b2);
                return null;
            }
        }

        private class ShortBooleanOperation : BooleanOperation
        {
            public ShortBooleanOperation()
            {
            }

            public static ShortBooleanOperation SharedShortBooleanOperation = new ShortBooleanOperation();

            /// <summary>
            /// Maps the short to 0 or 1, with any nonzero value counting as 1, and the boolean to 0
            /// or 1, then subtracts. Short 5 against true gives 1 - 1 = 0, and short 0 against true
            /// gives -1.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (((Int16)b1.GetValue()) == 0) ? 0 : 1;
                int right = ((bool)b2.GetValue()) ? 1 : 0;
                return left - right;
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(((Int16)b1.GetValue()) == 1); }
        }

        private class IntBooleanOperation : BooleanOperation
        {
            public IntBooleanOperation()
            {
            }

            public static IntBooleanOperation SharedIntBooleanOperation = new IntBooleanOperation();

            /// <summary>
            /// Same rule for Int32: any nonzero value counts as true, so -3 against true compares
            /// as 0.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (((Int32)b1.GetValue()) == 0) ? 0 : 1;
                int right = ((bool)b2.GetValue()) ? 1 : 0;
                return left - right;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(((Int32)b1.GetValue()) == 1); }
        }

        /// <summary>
        /// Boolean on the left, short on the right. Compare swaps the operands into
        /// ShortBooleanOperation and negates, so true against short 0 gives -(0 - 1) = 1.
        /// Converting the boolean leaves it unchanged.
        /// </summary>
        private sealed class ShortBooleanReversed : ShortBooleanOperation
        {
            public ShortBooleanReversed()
            {
            }

            public static ShortBooleanReversed SharedShortBooleanReversed = new ShortBooleanReversed();
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Boolean on the left, Int32 on the right. It reuses IntBooleanOperation by swapping and
        /// negating, so false against 7 gives -(1 - 0) = -1.
        /// </summary>
        private sealed class IntBooleanReversed : IntBooleanOperation
        {
            public IntBooleanReversed()
            {
            }

            public static IntBooleanReversed SharedIntBooleanReversed = new IntBooleanReversed();

            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        private class LongBooleanOperation : BooleanOperation
        {
            public LongBooleanOperation()
            {
            }

            public static LongBooleanOperation SharedLongBooleanOperation = new LongBooleanOperation();

            /// <summary>
            /// Long against boolean: zero is 0 and every other value is 1, matched against the
            /// boolean's 0 or 1.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (((Int64)b1.GetValue()) == 0L) ? 0 : 1;
                int right = ((bool)b2.GetValue()) ? 1 : 0;
                return left - right;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(((long)b1.GetValue()) == 1L); }
        }

        /// <summary>
        /// Boolean on the left, long on the right. It swaps into LongBooleanOperation and negates;
        /// converting the boolean returns it unchanged.
        /// </summary>
        private sealed class LongBooleanReversed : LongBooleanOperation
        {
            public LongBooleanReversed()
            {
            }

            public static LongBooleanReversed SharedLongBooleanReversed = new LongBooleanReversed();
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        private class FloatBooleanOperation : BooleanOperation
        {
            public FloatBooleanOperation()
            {
            }

            public static FloatBooleanOperation SharedFloatBooleanOperation = new FloatBooleanOperation();

            /// <summary>
            /// Only an exact 0f counts as 0, so 0.0001f against false gives 1. NaN is not equal to
            /// 0f, so it also counts as 1.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (((Single)b1.GetValue()) == 0f) ? 0 : 1;
                int right = ((bool)b2.GetValue()) ? 1 : 0;
                return left - right;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(((float)b1.GetValue()) == 1.0F); }
        }

        /// <summary>
        /// Boolean on the left, float on the right. It swaps and negates, so true against 0f gives
        /// -(0 - 1) = 1.
        /// </summary>
        private sealed class FloatBooleanReversed : FloatBooleanOperation
        {
            public FloatBooleanReversed()
            {
            }

            public static FloatBooleanReversed SharedFloatBooleanReversed = new FloatBooleanReversed();
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        private class DoubleBooleanOperation : BooleanOperation
        {
            public DoubleBooleanOperation()
            {
            }

            public static DoubleBooleanOperation SharedDoubleBooleanOperation = new DoubleBooleanOperation();

            /// <summary>
            /// Double against boolean, with the same exact-zero test as the float variant; -0.0
            /// also equals 0d and counts as false.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (((Double)b1.GetValue()) == 0d) ? 0 : 1;
                int right = ((bool)b2.GetValue()) ? 1 : 0;
                return left - right;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(((Double)b1.GetValue()) == 1.0); }
        }

        /// <summary>
        /// Boolean on the left, double on the right. It swaps into DoubleBooleanOperation and
        /// negates, and conversion returns the boolean unchanged.
        /// </summary>
        private sealed class DoubleBooleanReversed : DoubleBooleanOperation
        {
            public DoubleBooleanReversed()
            {
            }

            public static DoubleBooleanReversed SharedDoubleBooleanReversed = new DoubleBooleanReversed();
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// String on the left, boolean on the right. The string is read as a boolean literal before
        /// comparing.
        /// </summary>
        private class StringBooleanOperation : BooleanOperation
        {
            public StringBooleanOperation()
            {
            }

            public static StringBooleanOperation SharedStringBooleanOperation = new StringBooleanOperation();

            /// <summary>
            /// Accepts true, t or 1 as true and false, f or 0 as false, each checked with
            /// StringHelper.J. Any other text falls into this.Difference, which always throws the
            /// cast error for a BooleanOperation, so unrecognised text never silently counts as
            /// false.
            /// </summary>
            private bool ParseBoolean(IValue b1, IValue b2, IExecutionContext a)
            {
                String text = (string)b1.GetValue();
                bool result = StringHelper.J(text, "true")
                    || StringHelper.J(text, "t") || StringHelper.J(text, "1");
                if (!result && !StringHelper.J(text, "false") && !StringHelper.J(text, "f") && !StringHelper.J(text, "0")) this.Difference(b1, b2, a);
                return result;
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                // The parsed boolean is written back into the string operand before both sides are
                // compared as 0 or 1, so "t" against true gives 0.
                bool parsed = this.ParseBoolean(b1, b2, a);
                b1.WriteBack(parsed);
                int left = parsed ? 1 : 0;
                int right = ((bool)b2.GetValue()) ? 1 : 0;
                return (left - right);
            }

            /// <summary>
            /// Passes b1 as both operands, so a failed conversion names the string's type on both
            /// sides of the message.
            /// </summary>
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(this.ParseBoolean(b1, b1, a)); }
        }

        /// <summary>
        /// Boolean on the left, string on the right. Compare swaps the operands, so the string is
        /// still the side that is parsed and written back; conversion leaves the boolean unchanged.
        /// </summary>
        private sealed class StringBooleanReversed : StringBooleanOperation
        {
            public StringBooleanReversed()
            {
            }

            public static StringBooleanReversed SharedStringBooleanReversed = new StringBooleanReversed();
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Short on the left, string on the right. The string is parsed to Int16 on every call and
        /// the parsed value written back. Compare returns the raw difference: short 3 against "10"
        /// gives -7, which stays within Int32 because both sides are Int16.
        /// </summary>
        private class ParsedShortOperation : ValueOperation
        {
            public ParsedShortOperation()
            {
            }

            public static ParsedShortOperation SharedParsedShortOperation = new ParsedShortOperation();

            private int Minus(IValue b1, IValue b2) { return ((Int16)b1.GetValue()) - ParseShort(b2); }

            /// <summary>
            /// Int16.Parse uses the current culture. Text out of range, such as "40000", or
            /// non-numeric text is rethrown with the offending value and the parser's message,
            /// without an inner exception.
            /// </summary>
            protected Int16 ParseShort(IValue b)
            {
                try
                {
                    Int16 result = Int16.Parse(b.GetValue().ToString());
                    b.WriteBack(result);
                    return result;
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Error parsing '" + b.GetValue() + "' as short: " + e.Message);
                }
            }

            /// <summary>
            /// Int16 plus Int16 is computed as Int32, so the boxed sum is an Int32.
            /// </summary>
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int16)b1.GetValue() + ParseShort(b2); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
        }

        /// <summary>
        /// Int32 on the left, string on the right. Unlike the short variant, Compare uses explicit
        /// tests instead of returning the difference.
        /// </summary>
        private class ParsedIntOperation : ValueOperation
        {
            public ParsedIntOperation()
            {
            }

            public static ParsedIntOperation SharedParsedIntOperation = new ParsedIntOperation();

            private int Minus(IValue b1, IValue b2) { return ((Int32)b1.GetValue()) - ParseInt(b2); }

            /// <summary>
            /// Same parse-and-write-back pattern as ParseShort, using Int32.Parse with the current
            /// culture.
            /// </summary>
            protected Int32 ParseInt(IValue b)
            {
                try
                {
                    Int32 result = Int32.Parse(b.GetValue().ToString());
                    b.WriteBack(result);
                    return result;
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Error parsing '" + b.GetValue() + "' as integer: " + e.Message);
                }
            }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int32)b1.GetValue() + ParseInt(b2); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (Int32)b1.GetValue();
                int right = ParseInt(b2);
                // Tests the values directly rather than subtracting, so Int32.MinValue against "1"
                // still gives -1.
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
        }

        /// <summary>
        /// String on the left, short on the right. Every operation swaps the operands into
        /// ParsedShortOperation, so the string is always the parsed side. Difference negates the
        /// swapped comparison, which there is the raw difference: "7" against short 3 gives -(3 -
        /// 7) = 4. ConvertValue parses the string into a short value.
        /// </summary>
        private sealed class ParsedShortReversed : ParsedShortOperation
        {
            public ParsedShortReversed()
            {
            }

            public static ParsedShortReversed SharedParsedShortReversed = new ParsedShortReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(ParseShort(b1)); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
        }

        /// <summary>
        /// The same swap for Int32. Here Difference negates base.Difference, the Int32 subtraction,
        /// so "7" against 3 gives 4, while Compare returns only the sign.
        /// </summary>
        private sealed class ParsedIntReversed : ParsedIntOperation
        {
            public ParsedIntReversed()
            {
            }

            public static ParsedIntReversed SharedParsedIntReversed = new ParsedIntReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(int)base.Difference(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(ParseInt(b1)); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
        }

        /// <summary>
        /// Int64 on the left, string on the right, parsed with Int64.Parse; Sum and Difference are
        /// computed in long.
        /// </summary>
        private class ParsedLongOperation : ValueOperation
        {
            public ParsedLongOperation()
            {
            }

            public static ParsedLongOperation SharedParsedLongOperation = new ParsedLongOperation();

            private long Minus(IValue b1, IValue b2) { return ((long)b1.GetValue()) - ParseLong(b2); }

            /// <summary>
            /// The write-back replaces the string operand's content with the parsed Int64, if the
            /// operand keeps it.
            /// </summary>
            protected Int64 ParseLong(IValue b)
            {
                try
                {
                    Int64 result = Int64.Parse(b.GetValue().ToString());
                    b.WriteBack(result);
                    return result;
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Error parsing '" + b.GetValue() + "' as long: " + e.Message);
                }
            }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int64)b1.GetValue() + ParseLong(b2); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                long left = (Int64)b1.GetValue();
                long right = ParseLong(b2);
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
        }

        /// <summary>
        /// String on the left, long on the right. It swaps into ParsedLongOperation and negates;
        /// ConvertValue parses the string into an Int64.
        /// </summary>
        private sealed class ParsedLongReversed : ParsedLongOperation
        {
            public ParsedLongReversed()
            {
            }

            public static ParsedLongReversed SharedParsedLongReversed = new ParsedLongReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(Int64)base.Difference(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(ParseLong(b1)); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
        }

        /// <summary>
        /// Float on the left, string on the right, parsed with Single.Parse.
        /// </summary>
        private class ParsedFloatOperation : ValueOperation
        {
            public ParsedFloatOperation()
            {
            }

            public static ParsedFloatOperation SharedParsedFloatOperation = new ParsedFloatOperation();

            private float Minus(IValue b1, IValue b2) { return ((Single)b1.GetValue()) - ParseFloat(b2); }

            /// <summary>
            /// Single.Parse with the current culture accepts thousands separators, so under a
            /// culture whose group separator is a comma, "1,5" parses as 15.
            /// </summary>
            protected Single ParseFloat(IValue b)
            {
                try
                {
                    Single result = Single.Parse(b.GetValue().ToString());
                    b.WriteBack(result);
                    return result;
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Error parsing '" + b.GetValue() + "' as float: " + e.Message);
                }
            }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Single)b1.GetValue() + ParseFloat(b2); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                float left = (Single)b1.GetValue();
                float right = ParseFloat(b2);
                return left != right ? (left > right ? 1 : -1) : 0;
            }
        }

        /// <summary>
        /// String on the left, float on the right. The swap keeps the string as the parsed side,
        /// and ConvertValue yields a float.
        /// </summary>
        private sealed class ParsedFloatReversed : ParsedFloatOperation
        {
            public ParsedFloatReversed()
            {
            }

            public static ParsedFloatReversed SharedParsedFloatReversed = new ParsedFloatReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(float)base.Difference(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(ParseFloat(b1)); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
        }

        /// <summary>
        /// Double on the left, string on the right. Parsing follows the same culture rules as the
        /// float variant.
        /// </summary>
        private class ParsedDoubleOperation : ValueOperation
        {
            public ParsedDoubleOperation()
            {
            }

            public static ParsedDoubleOperation SharedParsedDoubleOperation = new ParsedDoubleOperation();

            private double Minus(IValue b1, IValue b2) { return ((Double)b1.GetValue()) - this.ParseDouble(b2); }

            /// <summary>
            /// A parse failure is rethrown as a plain exception that carries the offending text and
            /// the parser's message.
            /// </summary>
            protected Double ParseDouble(IValue b)
            {
                try
                {
                    Double result = Double.Parse(b.GetValue().ToString());
                    b.WriteBack(result);
                    return result;
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Error parsing '" + b.GetValue() + "' as double: " + e.Message);
                }
            }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Double)b1.GetValue() + this.ParseDouble(b2); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                double left = (Double)b1.GetValue();
                double right = this.ParseDouble(b2);
                return left != right ? (left > right ? 1 : -1) : 0;
            }
        }

        /// <summary>
        /// String on the left, double on the right. It swaps and negates, so "2.5" against 1.0
        /// gives -(1.0 - 2.5) = 1.5 from Difference.
        /// </summary>
        private sealed class ParsedDoubleReversed : ParsedDoubleOperation
        {
            public ParsedDoubleReversed()
            {
            }

            public static ParsedDoubleReversed SharedParsedDoubleReversed = new ParsedDoubleReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(Double)base.Difference(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(this.ParseDouble(b1)); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
        }

        /// <summary>
        /// Long with float. The long is converted to float, so large values round: 16777217L
        /// compares equal to 16777216f.
        /// </summary>
        private class LongFloatOperation : ValueOperation
        {
            public LongFloatOperation()
            {
            }

            public static LongFloatOperation SharedLongFloatOperation = new LongFloatOperation();

            private float Minus(IValue b1, IValue b2) { return ((Int64)b1.GetValue()) - (float)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int64)b1.GetValue() + (float)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                float left = (Int64)b1.GetValue();
                float right = (float)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((float)((Int64)b1.GetValue())); }
        }

        /// <summary>
        /// Long with double. Converting a long to double rounds above 2^53, so 9007199254740993
        /// becomes 9007199254740992 and compares equal to it.
        /// </summary>
        private class LongDoubleOperation : ValueOperation
        {
            public LongDoubleOperation()
            {
            }

            public static LongDoubleOperation SharedLongDoubleOperation = new LongDoubleOperation();

            private double Minus(IValue b1, IValue b2) { return ((Int64)b1.GetValue()) - (double)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int64)b1.GetValue() + (double)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                double left = (Int64)b1.GetValue();
                double right = (double)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((double)((Int64)b1.GetValue())); }
        }

        /// <summary>
        /// Two shorts. The difference fits Int32, at most 65535 in magnitude, so Compare can return
        /// it directly. Sum is an Int32 because Int16 arithmetic is done in int.
        /// </summary>
        private sealed class ShortOperation : ValueOperation
        {
            public ShortOperation()
            {
            }

            public static ShortOperation SharedShortOperation = new ShortOperation();

            private int Minus(IValue b1, IValue b2) { return ((Int16)b1.GetValue()) - ((Int16)b2.GetValue()); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int16)b1.GetValue() + (Int16)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Two Int32 values. Compare tests the values directly, so Int32.MinValue against 1 gives
        /// -1.
        /// </summary>
        private sealed class IntOperation : ValueOperation
        {
            public IntOperation()
            {
            }

            public static IntOperation SharedIntOperation = new IntOperation();

            private int Minus(IValue b1, IValue b2) { return ((Int32)b1.GetValue()) - ((Int32)b2.GetValue()); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int32)b1.GetValue() + (Int32)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (Int32)b1.GetValue();
                int right = (Int32)b2.GetValue();
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Short on the left, Int32 on the right. The short is widened, and ConvertValue yields an
        /// Int32.
        /// </summary>
        private class ShortIntOperation : ValueOperation
        {
            public ShortIntOperation()
            {
            }

            public static ShortIntOperation SharedShortIntOperation = new ShortIntOperation();

            private int Minus(IValue b1, IValue b2) { return ((Int16)b1.GetValue()) - ((Int32)b2.GetValue()); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int16)b1.GetValue() + (Int32)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (Int16)b1.GetValue();
                int right = (Int32)b2.GetValue();
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((Int32)((Int16)b1.GetValue())); }
        }

        /// <summary>
        /// Short on the left, Int64 on the right. Sum and Difference are longs, and ConvertValue
        /// widens to Int64.
        /// </summary>
        private class ShortLongOperation : ValueOperation
        {
            public ShortLongOperation()
            {
            }

            public static ShortLongOperation SharedShortLongOperation = new ShortLongOperation();

            private long Minus(IValue b1, IValue b2) { return ((Int16)b1.GetValue()) - (Int64)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int16)b1.GetValue() + (Int64)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                long left = (Int16)b1.GetValue();
                long right = (Int64)b2.GetValue();
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((Int64)((Int16)b1.GetValue())); }
        }

        /// <summary>
        /// Int32 on the left, short on the right. It swaps into ShortIntOperation and negates, so
        /// 10 against short 3 gives -(3 - 10) = 7 from Difference.
        /// </summary>
        private sealed class ShortIntReversed : ShortIntOperation
        {
            public ShortIntReversed()
            {
            }

            public static ShortIntReversed SharedShortIntReversed = new ShortIntReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(int)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Int32 on the left, Int64 on the right. Sum and Difference are longs, and ConvertValue
        /// widens to Int64, which is the path CastTo takes for an Int32 aimed at the long column.
        /// </summary>
        private class IntLongOperation : ValueOperation
        {
            public IntLongOperation()
            {
            }

            public static IntLongOperation SharedIntLongOperation = new IntLongOperation();

            private long Minus(IValue b1, IValue b2) { return ((Int32)b1.GetValue()) - (Int64)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Int32)b1.GetValue() + (Int64)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                long left = (Int32)b1.GetValue();
                long right = (Int64)b2.GetValue();
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((Int64)((Int32)b1.GetValue())); }
        }

        /// <summary>
        /// Long on the left, short on the right. It swaps into ShortLongOperation and negates;
        /// conversion returns the long unchanged.
        /// </summary>
        private sealed class ShortLongReversed : ShortLongOperation
        {
            public ShortLongReversed()
            {
            }

            public static ShortLongReversed SharedShortLongReversed = new ShortLongReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(Int64)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Long on the left, Int32 on the right. It uses the same swap-and-negate pattern over
        /// IntLongOperation.
        /// </summary>
        private sealed class IntLongReversed : IntLongOperation
        {
            public IntLongReversed()
            {
            }

            public static IntLongReversed SharedIntLongReversed = new IntLongReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(Int64)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Two longs. Compare uses explicit tests, so the result is -1, 0 or 1 for any pair of
        /// values.
        /// </summary>
        private sealed class LongOperation : ValueOperation
        {
            public LongOperation()
            {
            }

            public static LongOperation SharedLongOperation = new LongOperation();

            private long Minus(IValue b1, IValue b2) { return ((long)b1.GetValue()) - (long)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (long)b1.GetValue() + (long)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                long left = (long)b1.GetValue();
                long right = (long)b2.GetValue();
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Float on the left, short on the right. Everything is delegated to ShortFloatOperation
        /// with the operands swapped, and Difference and Compare are negated.
        /// </summary>
        private sealed class FloatShortReversed : ShortFloatOperation
        {
            public FloatShortReversed()
            {
            }

            public static FloatShortReversed SharedFloatShortReversed = new FloatShortReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(float)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Float on the left, Int32 on the right. The Int32 still goes through float conversion,
        /// with the same 24-bit rounding.
        /// </summary>
        private sealed class FloatIntReversed : IntFloatOperation
        {
            public FloatIntReversed()
            {
            }

            public static FloatIntReversed SharedFloatIntReversed = new FloatIntReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(float)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Double on the left, short on the right, using swap and negate over ShortDoubleOperation.
        /// </summary>
        private sealed class DoubleShortReversed : ShortDoubleOperation
        {
            public DoubleShortReversed()
            {
            }

            public static DoubleShortReversed SharedDoubleShortReversed = new DoubleShortReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(double)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Double on the left, Int32 on the right, using swap and negate over IntDoubleOperation.
        /// </summary>
        private sealed class DoubleIntReversed : IntDoubleOperation
        {
            public DoubleIntReversed()
            {
            }

            public static DoubleIntReversed SharedDoubleIntReversed = new DoubleIntReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(double)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Float on the left, long on the right. The long is rounded to float inside
        /// LongFloatOperation.
        /// </summary>
        private sealed class FloatLongReversed : LongFloatOperation
        {
            public FloatLongReversed()
            {
            }

            public static FloatLongReversed SharedFloatLongReversed = new FloatLongReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(float)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Double on the left, long on the right. The long is rounded to double above 2^53 inside
        /// LongDoubleOperation.
        /// </summary>
        private sealed class DoubleLongReversed : LongDoubleOperation
        {
            public DoubleLongReversed()
            {
            }

            public static DoubleLongReversed SharedDoubleLongReversed = new DoubleLongReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(double)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        private sealed class FloatOperation : ValueOperation
        {
            public FloatOperation()
            {
            }

            public static FloatOperation SharedFloatOperation = new FloatOperation();

            private float Minus(IValue b1, IValue b2) { return ((Single)b1.GetValue()) - (float)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Single)b1.GetValue() + (float)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            /// <summary>
            /// Two floats. Because the test is !=, 0.0f and -0.0f are equal and give 0.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                float left = (Single)b1.GetValue();
                float right = (float)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Double on the left, float on the right. The float is widened, so 0.1 against 0.1f
        /// compares as -1, because (double)0.1f is 0.100000001490116...
        /// </summary>
        private class DoubleFloatOperation : ValueOperation
        {
            public DoubleFloatOperation()
            {
            }

            public static DoubleFloatOperation SharedDoubleFloatOperation = new DoubleFloatOperation();

            private double Minus(IValue b1, IValue b2) { return ((Double)b1.GetValue()) - (float)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Double)b1.GetValue() + (float)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                double left = (Double)b1.GetValue();
                double right = (float)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Float on the left, double on the right. Operations are swapped into
        /// DoubleFloatOperation, and ConvertValue widens the float to double.
        /// </summary>
        private sealed class DoubleFloatReversed : DoubleFloatOperation
        {
            public DoubleFloatReversed()
            {
            }

            public static DoubleFloatReversed SharedDoubleFloatReversed = new DoubleFloatReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(Double)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((double)((Single)b1.GetValue())); }
        }

        /// <summary>
        /// Two doubles, compared with explicit tests like the float pair.
        /// </summary>
        private sealed class DoubleOperation : ValueOperation
        {
            public DoubleOperation()
            {
            }

            public static DoubleOperation SharedDoubleOperation = new DoubleOperation();

            private double Minus(IValue b1, IValue b2) { return ((Double)b1.GetValue()) - (Double)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (Double)b1.GetValue() + (Double)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                double left = (Double)b1.GetValue();
                double right = (Double)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Decimal pair. Decimal arithmetic throws OverflowException beyond about 7.9e28 in
        /// magnitude, and CompareTo ignores trailing zeros, so 1.0m equals 1m.
        /// </summary>
        private class DecimalOperation : ValueOperation
        {
            public DecimalOperation()
            {
            }

            public static DecimalOperation SharedDecimalOperation = new DecimalOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() + (decimal)b2.GetValue();
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() - (decimal)b2.GetValue();
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = (decimal)b2.GetValue();
                return left.CompareTo(right);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return b1;
            }
        }

        /// <summary>
        /// Decimal on the left, long on the right. new decimal(long) is exact for every Int64.
        /// </summary>
        private class DecimalLongOperation : DecimalOperation
        {
            public DecimalLongOperation()
            {
            }

            public static DecimalLongOperation SharedDecimalLongOperation = new DecimalLongOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() + new decimal((long)b2.GetValue());
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() - new decimal((long)b2.GetValue());
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return b1;
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = new decimal((long)b2.GetValue());
                return left.CompareTo(right);
            }
        }

        /// <summary>
        /// Long on the left, decimal on the right. It swaps and negates, and converting produces an
        /// exact decimal.
        /// </summary>
        private sealed class LongDecimalReversed : DecimalLongOperation
        {
            public LongDecimalReversed()
            {
            }

            public static LongDecimalReversed SharedLongDecimalReversed = new LongDecimalReversed();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return base.Sum(b2, b1, a);
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return -(decimal)base.Difference(b2, b1, a);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(new decimal((long)b1.GetValue()));
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                return -base.Compare(b2, b1, a);
            }
        }

        /// <summary>
        /// Decimal on the left, short on the right. The short is turned into an exact decimal.
        /// </summary>
        private class DecimalShortOperation : DecimalOperation
        {
            public DecimalShortOperation()
            {
            }

            public static DecimalShortOperation SharedDecimalShortOperation = new DecimalShortOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() + new decimal((Int16)b2.GetValue());
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() - new decimal((Int16)b2.GetValue());
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return b1;
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = new decimal((Int16)b2.GetValue());
                return left.CompareTo(right);
            }
        }

        /// <summary>
        /// Decimal on the left, Int32 on the right. The Int32 is turned into an exact decimal.
        /// </summary>
        private class DecimalIntOperation : DecimalOperation
        {
            public DecimalIntOperation()
            {
            }

            public static DecimalIntOperation SharedDecimalIntOperation = new DecimalIntOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() + new decimal((Int32)b2.GetValue());
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() - new decimal((Int32)b2.GetValue());
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return b1;
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = new decimal((Int32)b2.GetValue());
                return left.CompareTo(right);
            }
        }

        /// <summary>
        /// Short on the left, decimal on the right. It swaps into DecimalShortOperation and
        /// negates; ConvertValue yields a decimal.
        /// </summary>
        private sealed class ShortDecimalReversed : DecimalShortOperation
        {
            public ShortDecimalReversed()
            {
            }

            public static ShortDecimalReversed SharedShortDecimalReversed = new ShortDecimalReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return base.Sum(b2, b1, a);
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return -(decimal)base.Difference(b2, b1, a);
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                return -base.Compare(b2, b1, a);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(new decimal((Int16)b1.GetValue()));
            }
        }

        /// <summary>
        /// Int32 on the left, decimal on the right. It swaps into DecimalIntOperation and negates;
        /// ConvertValue yields a decimal.
        /// </summary>
        private sealed class IntDecimalReversed : DecimalIntOperation
        {
            public IntDecimalReversed()
            {
            }

            public static IntDecimalReversed SharedIntDecimalReversed = new IntDecimalReversed();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return base.Sum(b2, b1, a);
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return -(decimal)base.Difference(b2, b1, a);
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                return -base.Compare(b2, b1, a);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(new decimal((Int32)b1.GetValue()));
            }
        }

        /// <summary>
        /// Decimal on the left, float on the right. new decimal(float) keeps at most seven
        /// significant digits and throws OverflowException for NaN, infinity or values outside
        /// decimal's range, so such floats make Sum, Difference and Compare throw.
        /// </summary>
        private class DecimalFloatOperation : DecimalOperation
        {
            public DecimalFloatOperation()
            {
            }

            public static DecimalFloatOperation SharedDecimalFloatOperation = new DecimalFloatOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() + new decimal((Single)b2.GetValue());
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() - new decimal((Single)b2.GetValue());
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return b1;
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = new decimal((Single)b2.GetValue());
                return left.CompareTo(right);
            }
        }

        /// <summary>
        /// Float on the left, decimal on the right. ConvertValue has the same seven-digit rounding
        /// and the same overflow cases.
        /// </summary>
        private sealed class FloatDecimalReversed : DecimalFloatOperation
        {
            public FloatDecimalReversed()
            {
            }

            public static FloatDecimalReversed SharedFloatDecimalReversed = new FloatDecimalReversed();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return base.Sum(b2, b1, a);
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return -(decimal)base.Difference(b2, b1, a);
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                return -base.Compare(b2, b1, a);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(new decimal((Single)b1.GetValue()));
            }
        }

        /// <summary>
        /// Decimal on the left, double on the right. new decimal(double) keeps at most fifteen
        /// significant digits and throws for NaN, infinity or out-of-range values.
        /// </summary>
        private class DecimalDoubleOperation : DecimalOperation
        {
            public DecimalDoubleOperation()
            {
            }

            public static DecimalDoubleOperation SharedDecimalDoubleOperation = new DecimalDoubleOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() + new decimal((Double)b2.GetValue());
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() - new decimal((Double)b2.GetValue());
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return b1;
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = new decimal((Double)b2.GetValue());
                return left.CompareTo(right);
            }
        }

        /// <summary>
        /// Double on the left, decimal on the right. It swaps and negates, and ConvertValue has the
        /// same fifteen-digit rounding.
        /// </summary>
        private sealed class DoubleDecimalReversed : DecimalDoubleOperation
        {
            public DoubleDecimalReversed()
            {
            }

            public static DoubleDecimalReversed SharedDoubleDecimalReversed = new DoubleDecimalReversed();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return base.Sum(b2, b1, a);
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return -(decimal)base.Difference(b2, b1, a);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(new decimal((Double)b1.GetValue()));
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                return -base.Compare(b2, b1, a);
            }
        }

        /// <summary>
        /// Decimal on the left, string on the right. The string is parsed with decimal.Parse under
        /// the current culture and written back.
        /// </summary>
        private class ParsedDecimalOperation : DecimalOperation
        {
            public ParsedDecimalOperation()
            {
            }

            public static ParsedDecimalOperation SharedParsedDecimalOperation = new ParsedDecimalOperation();

            protected decimal ParseDecimal(IValue b)
            {
                try
                {
                    decimal result = decimal.Parse(b.GetValue().ToString());
                    b.WriteBack(result);
                    return result;
                }
                catch (System.Exception e)
                {
                    // The rethrown message carries only the parser's text, not the input value or
                    // the inner exception.
                    throw new System.Exception("Parsing error " + e.Message);
                }
            }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (decimal)b1.GetValue() + ParseDecimal(b2); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return (decimal)b1.GetValue() - ParseDecimal(b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = ParseDecimal(b2);
                b2.WriteBack(right);
                return left.CompareTo(right);
            }
        }

        /// <summary>
        /// String on the left, decimal on the right. It swaps and negates, and ConvertValue parses
        /// the string into a decimal.
        /// </summary>
        private sealed class ParsedDecimalReversed : ParsedDecimalOperation
        {
            public ParsedDecimalReversed()
            {
            }

            public static ParsedDecimalReversed SharedParsedDecimalReversed = new ParsedDecimalReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(decimal)base.Difference(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(ParseDecimal(b1)); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
        }

        private class DecimalBooleanOperation : BooleanOperation
        {
            public DecimalBooleanOperation()
            {
            }

            public static DecimalBooleanOperation SharedDecimalBooleanOperation = new DecimalBooleanOperation();

            /// <summary>
            /// true becomes 1 and false becomes 0, then the values are compared as decimals: 2.5
            /// against true gives 1, and 1.00 against true gives 0.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = ((bool)b2.GetValue()) ? decimal.One : decimal.Zero;
                return left.CompareTo(right);
            }

            /// <summary>
            /// Converts to true only when the decimal equals one, trailing zeros included, so 1.00
            /// is true.
            /// </summary>
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(decimal.Compare((decimal)b1.GetValue(), decimal.One) == 0); }
        }

        /// <summary>
        /// Boolean on the left, decimal on the right. It swaps and negates; conversion returns the
        /// boolean unchanged.
        /// </summary>
        private sealed class DecimalBooleanReversed : DecimalBooleanOperation
        {
            public DecimalBooleanReversed()
            {
            }

            public static DecimalBooleanReversed SharedDecimalBooleanReversed = new DecimalBooleanReversed();
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Two bytes. Sum is Int32 (200 + 100 = 300), and Compare returns the raw difference, which
        /// lies within -255 to 255.
        /// </summary>
        private sealed class ByteOperation : ValueOperation
        {
            public ByteOperation()
            {
            }

            public static ByteOperation SharedByteOperation = new ByteOperation();

            private int Minus(IValue b1, IValue b2) { return ((byte)b1.GetValue()) - ((byte)b2.GetValue()); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (byte)b1.GetValue() + (byte)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Byte on the left, short on the right. Both are widened to int, so Compare's raw
        /// difference cannot overflow, and ConvertValue yields a short.
        /// </summary>
        private class ByteShortOperation : ValueOperation
        {
            public ByteShortOperation()
            {
            }

            public static ByteShortOperation SharedByteShortOperation = new ByteShortOperation();

            private int Minus(IValue b1, IValue b2) { return ((byte)b1.GetValue()) - ((Int16)b2.GetValue()); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (byte)b1.GetValue() + (Int16)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((Int16)((byte)b1.GetValue())); }
        }

        /// <summary>
        /// Byte on the left, Int32 on the right. Compare uses explicit tests, and ConvertValue
        /// yields an Int32.
        /// </summary>
        private class ByteIntOperation : ValueOperation
        {
            public ByteIntOperation()
            {
            }

            public static ByteIntOperation SharedByteIntOperation = new ByteIntOperation();

            private int Minus(IValue b1, IValue b2) { return ((byte)b1.GetValue()) - ((Int32)b2.GetValue()); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (byte)b1.GetValue() + (Int32)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (byte)b1.GetValue();
                int right = (Int32)b2.GetValue();
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((Int32)((byte)b1.GetValue())); }
        }

        /// <summary>
        /// Byte on the left, Int64 on the right. The work is done in long, and ConvertValue yields
        /// an Int64.
        /// </summary>
        private class ByteLongOperation : ValueOperation
        {
            public ByteLongOperation()
            {
            }

            public static ByteLongOperation SharedByteLongOperation = new ByteLongOperation();

            private long Minus(IValue b1, IValue b2) { return ((byte)b1.GetValue()) - ((Int64)b2.GetValue()); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (byte)b1.GetValue() + (Int64)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                long left = (byte)b1.GetValue();
                long right = (Int64)b2.GetValue();
                return left != right ? (left <= right ? -1 : 1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((Int64)((byte)b1.GetValue())); }
        }

        /// <summary>
        /// Byte on the left, float on the right. Every byte is exact as a float, so only the float
        /// side can be NaN.
        /// </summary>
        private class ByteFloatOperation : ValueOperation
        {
            public ByteFloatOperation()
            {
            }

            public static ByteFloatOperation SharedByteFloatOperation = new ByteFloatOperation();

            private float Minus(IValue b1, IValue b2) { return ((byte)b1.GetValue()) - (float)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (byte)b1.GetValue() + (float)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                float left = (byte)b1.GetValue();
                float right = (float)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((float)((byte)b1.GetValue())); }
        }

        /// <summary>
        /// Byte on the left, double on the right. The byte is widened exactly, and ConvertValue
        /// yields a double.
        /// </summary>
        private class ByteDoubleOperation : ValueOperation
        {
            public ByteDoubleOperation()
            {
            }

            public static ByteDoubleOperation SharedByteDoubleOperation = new ByteDoubleOperation();

            private double Minus(IValue b1, IValue b2) { return ((byte)b1.GetValue()) - (Double)b2.GetValue(); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (byte)b1.GetValue() + (Double)b2.GetValue(); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                double left = (byte)b1.GetValue();
                double right = (Double)b2.GetValue();
                return left != right ? (left > right ? 1 : -1) : 0;
            }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue((Double)((byte)b1.GetValue())); }
        }

        /// <summary>
        /// Short on the left, byte on the right. It swaps into ByteShortOperation and negates, so
        /// short 300 against byte 20 gives -(20 - 300) = 280.
        /// </summary>
        private sealed class ShortByteReversed : ByteShortOperation
        {
            public ShortByteReversed()
            {
            }

            public static ShortByteReversed SharedShortByteReversed = new ShortByteReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(int)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Int32 on the left, byte on the right, using swap and negate over ByteIntOperation.
        /// </summary>
        private sealed class IntByteReversed : ByteIntOperation
        {
            public IntByteReversed()
            {
            }

            public static IntByteReversed SharedIntByteReversed = new IntByteReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(int)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Long on the left, byte on the right, using swap and negate over ByteLongOperation.
        /// </summary>
        private sealed class LongByteReversed : ByteLongOperation
        {
            public LongByteReversed()
            {
            }

            public static LongByteReversed SharedLongByteReversed = new LongByteReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(long)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Float on the left, byte on the right, using swap and negate over ByteFloatOperation.
        /// </summary>
        private sealed class FloatByteReversed : ByteFloatOperation
        {
            public FloatByteReversed()
            {
            }

            public static FloatByteReversed SharedFloatByteReversed = new FloatByteReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(float)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Double on the left, byte on the right, using swap and negate over ByteDoubleOperation.
        /// </summary>
        private sealed class DoubleByteReversed : ByteDoubleOperation
        {
            public DoubleByteReversed()
            {
            }

            public static DoubleByteReversed SharedDoubleByteReversed = new DoubleByteReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(Double)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Decimal on the left, byte on the right. The byte becomes an exact decimal.
        /// </summary>
        private class DecimalByteOperation : DecimalOperation
        {
            public DecimalByteOperation()
            {
            }

            public static DecimalByteOperation SharedDecimalByteOperation = new DecimalByteOperation();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() + new decimal((byte)b2.GetValue());
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return (decimal)b1.GetValue() - new decimal((byte)b2.GetValue());
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return b1;
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                decimal left = (decimal)b1.GetValue();
                decimal right = new decimal((byte)b2.GetValue());
                return left.CompareTo(right);
            }
        }

        /// <summary>
        /// Byte on the left, decimal on the right. It swaps and negates, and ConvertValue yields a
        /// decimal.
        /// </summary>
        private sealed class ByteDecimalReversed : DecimalByteOperation
        {
            public ByteDecimalReversed()
            {
            }

            public static ByteDecimalReversed SharedByteDecimalReversed = new ByteDecimalReversed();

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a)
            {
                return base.Sum(b2, b1, a);
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a)
            {
                return -(decimal)base.Difference(b2, b1, a);
            }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                return -base.Compare(b2, b1, a);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(new decimal((byte)b1.GetValue()));
            }
        }

        /// <summary>
        /// Byte on the left, string on the right. The string is parsed to a byte and written back,
        /// and Compare returns the raw difference.
        /// </summary>
        private class ParsedByteOperation : ValueOperation
        {
            public ParsedByteOperation()
            {
            }

            public static ParsedByteOperation SharedParsedByteOperation = new ParsedByteOperation();

            private int Minus(IValue b1, IValue b2) { return ((byte)b1.GetValue()) - ParseByte(b2); }

            protected byte ParseByte(IValue b)
            {
                try
                {
                    // NumberStyles.Integer allows surrounding whitespace and a leading sign, so "
                    // 7 " parses, while "-1" and "256" fall outside Byte's range and are rethrown
                    // as a parsing error.
                    byte result = byte.Parse(b.GetValue().ToString(), NumberStyles.Integer);
                    b.WriteBack(result);
                    return result;
                }
                catch (System.Exception e)
                {
                    throw new System.Exception("Parsing error " + e.Message);
                }
            }

            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return (byte)b1.GetValue() + ParseByte(b2); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return this.Minus(b1, b2); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// String on the left, byte on the right. It swaps and negates, and ConvertValue parses the
        /// string into a byte.
        /// </summary>
        private sealed class ParsedByteReversed : ParsedByteOperation
        {
            public ParsedByteReversed()
            {
            }

            public static ParsedByteReversed SharedParsedByteReversed = new ParsedByteReversed();
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return base.Sum(b2, b1, a); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return -(int)base.Difference(b2, b1, a); }
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(ParseByte(b1)); }
        }

        private class ByteBooleanOperation : BooleanOperation
        {
            public ByteBooleanOperation()
            {
            }

            public static ByteBooleanOperation SharedByteBooleanOperation = new ByteBooleanOperation();

            /// <summary>
            /// Byte against boolean: 0 is false and every other byte counts as true.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                int left = (((byte)b1.GetValue()) == 0) ? 0 : 1;
                int right = ((bool)b2.GetValue()) ? 1 : 0;
                return left - right;
            }
            /// <summary>
            /// Any nonzero byte converts to true.
            /// </summary>
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return new ScalarValue(((byte)b1.GetValue()) != 0); }
        }

        /// <summary>
        /// Boolean on the left, byte on the right. It swaps and negates; conversion returns the
        /// boolean unchanged.
        /// </summary>
        private sealed class ByteBooleanReversed : ByteBooleanOperation
        {
            public ByteBooleanReversed()
            {
            }

            public static ByteBooleanReversed SharedByteBooleanReversed = new ByteBooleanReversed();
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Byte arrays. Sum, inherited from ObjectOperation, returns null, and Difference returns
        /// the comparison.
        /// </summary>
        private sealed class BinaryOperation : ObjectOperation
        {
            public BinaryOperation()
            {
            }

            public static BinaryOperation SharedBinaryOperation = new BinaryOperation();
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Compare(b1, b2, a); }

            /// <summary>
            /// Length decides first, so {9} sorts before {1, 2} (1 - 2 = -1). Arrays of equal
            /// length are compared byte by byte, returning the first nonzero difference: {1, 5}
            /// against {1, 3} gives 2. Two empty arrays give 0.
            /// </summary>
            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                Byte[] left = (Byte[])b1.GetValue();
                Byte[] right = (Byte[])b2.GetValue();
                int leftLength = left.Length;
                int rightLength = right.Length;
                if (leftLength != rightLength) return leftLength - rightLength;
                int result = 0;
                // The loop stops as soon as result becomes nonzero.
                for (int index = 0; result == 0 && index < leftLength; index++)
                {
                    result = left[index] - right[index];
                }
                return result;
            }

            /// <summary>
            /// Converting a binary value yields an Int32 hash rather than bytes. Starting from 1,
            /// each byte is folded in as 31 * result + byte, so {1, 2} gives 31 + 1 = 32, then 32 *
            /// 31 + 2 = 994.
            /// </summary>
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                Byte[] bytes = (Byte[])b1.GetValue();
                int result = 1;
                foreach (Byte item in bytes)
                {
                    result = 31 * result + item;
                }
                return new ScalarValue(result);
            }
        }

        /// <summary>
        /// Two time values ordered by TimeValue.aal. Difference returns that ordering and Sum
        /// returns null, so Add on two times yields a null value.
        /// </summary>
        private sealed class TimeOperation : ValueOperation
        {
            public TimeOperation()
            {
            }

            public static TimeOperation SharedTimeOperation = new TimeOperation();

            private int CompareTimes(TimeValue b1, TimeValue b2) { return b1.aal(b2); }
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Compare(b1, b2, a); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return null; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                TimeValue left = (TimeValue)b1.GetValue();
                TimeValue right = (TimeValue)b2.GetValue();
                return this.CompareTimes(left, right);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Time on the left, string on the right. The string is parsed, written back as a
        /// TimeValue, then compared with aal.
        /// </summary>
        private class TimeLiteralOperation : ValueOperation
        {
            public TimeLiteralOperation()
            {
            }

            public static TimeLiteralOperation SharedTimeLiteralOperation = new TimeLiteralOperation();

            /// <summary>
            /// Parses with code 17 through B. A TimeValue is used as it is, and anything else is
            /// cast to DateTimeValue and narrowed with ToTime. A null parse result fails the
            /// is-test, so the check in the second branch is the one that throws.
            /// </summary>
            protected TimeValue ParseTime(IValue b, IExecutionContext c)
            {
                string text = Convert.ToString(b.GetValue());
                Object parsed = c.Sx(true).B(text, 17, 0);
                if (parsed is TimeValue)
                {
                    TimeValue time = (TimeValue)parsed;
                    if (time == null) throw new System.Exception("Wrong time literal.");
                    return time;
                }
                else
                {
                    DateTimeValue dateTime = (DateTimeValue)parsed;
                    if (dateTime == null) throw new System.Exception("Wrong time literal.");
                    return ValueBase.ToTime(dateTime);
                }
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Compare(b1, b2, a); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return null; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                TimeValue left = (TimeValue)b1.GetValue();
                TimeValue right = this.ParseTime(b2, a);
                b2.WriteBack(right);
                return left.aal(right);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// String on the left, time on the right. The left string is parsed, written back and
        /// ordered against the time. ConvertValue wraps the parsed time in a ScalarValue built with
        /// the arguments 17 and false.
        /// </summary>
        private sealed class TimeLiteralReversed : TimeLiteralOperation
        {
            public TimeLiteralReversed()
            {
            }

            public static TimeLiteralReversed SharedTimeLiteralReversed = new TimeLiteralReversed();
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Compare(b1, b2, a); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return null; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                TimeValue left = this.ParseTime(b1, a);
                TimeValue right = (TimeValue)b2.GetValue();
                b1.WriteBack(left);
                return left.aal(right);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(this.ParseTime(b1, a), 17, false);
            }
        }

        /// <summary>
        /// Time on the left, date on the right. The date is narrowed with ToTime, written back into
        /// the date operand, and then compared with aal.
        /// </summary>
        private class DateToTimeOperation : ValueOperation
        {
            public DateToTimeOperation()
            {
            }

            public static DateToTimeOperation SharedDateToTimeOperation = new DateToTimeOperation();

            protected TimeValue ConvertDateToTime(IValue b)
            {
                return ValueBase.ToTime((DateTimeValue)b.GetValue());
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Compare(b1, b2, a); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return null; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                TimeValue left = (TimeValue)b1.GetValue();
                TimeValue right = this.ConvertDateToTime(b2);
                b2.WriteBack(right);
                return left.aal(right);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Date on the left, time on the right. It mirrors DateToTimeOperation, and ConvertValue
        /// narrows the date to a TimeValue wrapped with the arguments 17 and false.
        /// </summary>
        private sealed class TimeDateReversed : DateToTimeOperation
        {
            public TimeDateReversed()
            {
            }

            public static TimeDateReversed SharedTimeDateReversed = new TimeDateReversed();
            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Compare(b1, b2, a); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return null; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                TimeValue left = this.ConvertDateToTime(b1);
                TimeValue right = (TimeValue)b2.GetValue();
                b1.WriteBack(left);
                return left.aal(right);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(this.ConvertDateToTime(b1), 17, false);
            }
        }

        /// <summary>
        /// Two Guids ordered by Guid.CompareTo. Difference returns the ordering, Sum returns null,
        /// and the inherited ConvertValue returns the value unchanged.
        /// </summary>
        private class GuidOperation : ObjectOperation
        {
            public GuidOperation()
            {
            }

            public static GuidOperation SharedGuidOperation = new GuidOperation();

            /// <summary>
            /// The operand must hold a string; it is parsed through c.Sx(true).iT, and any failure
            /// surfaces through CompareValue's or ConvertTo's wrapper.
            /// </summary>
            protected System.Guid ParseGuid(IValue b, IExecutionContext c)
            {
                string text = (string)b.GetValue();
                return c.Sx(true).iT(text);
            }

            public override Object Difference(IValue b1, IValue b2, IExecutionContext a) { return Compare(b1, b2, a); }
            public override Object Sum(IValue b1, IValue b2, IExecutionContext a) { return null; }

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                System.Guid left = (System.Guid)b1.GetValue();
                System.Guid right = (System.Guid)b2.GetValue();
                return left.CompareTo(right);
            }
        }

        /// <summary>
        /// String on the left, Guid on the right. The string is parsed, written back and compared;
        /// ConvertValue builds a ScalarValue from the parsed Guid with the arguments 9 and false.
        /// </summary>
        private class GuidLiteralOperation : GuidOperation
        {
            public GuidLiteralOperation()
            {
            }

            public static GuidLiteralOperation SharedGuidLiteralOperation = new GuidLiteralOperation();

            public override int Compare(IValue b1, IValue b2, IExecutionContext a)
            {
                System.Guid left = this.ParseGuid(b1, a);
                System.Guid right = (System.Guid)b2.GetValue();
                b1.WriteBack(left);
                return left.CompareTo(right);
            }

            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a)
            {
                return new ScalarValue(this.ParseGuid(b1, a), 9, false);
            }
        }

        /// <summary>
        /// Guid on the left, string on the right. Compare swaps into GuidLiteralOperation, so the
        /// string is still the side that is parsed and written back.
        /// </summary>
        private sealed class GuidReversed : GuidLiteralOperation
        {
            public GuidReversed()
            {
            }

            public static GuidReversed SharedGuidReversed = new GuidReversed();
            public override int Compare(IValue b1, IValue b2, IExecutionContext a) { return -base.Compare(b2, b1, a); }
            public override IValue ConvertValue(IValue b1, int p, IExecutionContext a) { return b1; }
        }

        /// <summary>
        /// Closed set of type tags. The private constructor hands out ordinals 0 to 13 in field
        /// declaration order, because static field initializers run in textual order. Those
        /// ordinals index Operations directly, so adding or reordering a field shifts every row and
        /// column of the table.
        /// </summary>
        public sealed class DataType : IComparable<DataType>
        {
            private static int nextOrdinal = 0;
            public static DataType ByteType = new DataType();
            public static DataType ShortType = new DataType();
            public static DataType IntegerType = new DataType();
            public static DataType LongType = new DataType();
            public static DataType FloatType = new DataType();
            public static DataType DoubleType = new DataType();
            public static DataType StringType = new DataType();
            public static DataType BooleanType = new DataType();
            public static DataType DateType = new DataType();
            public static DataType DecimalType = new DataType();
            public static DataType BinaryType = new DataType();
            public static DataType TimeType = new DataType();
            public static DataType GuidType = new DataType();
            public static DataType NullType = new DataType();

            private int ordinal;

            private DataType()
            {
                // Each call takes the current counter and advances it, so the first tag is 0 and
                // NullType is 13.
                this.ordinal = nextOrdinal++;
            }

            public int GetOrdinal()
            {
                return ordinal;
            }

            /// <summary>
            /// Orders tags by ordinal; a null argument throws a NullReferenceException.
            /// </summary>
            public int CompareTo(DataType k)
            {
                return ordinal.CompareTo(k.ordinal);
            }
        }

        /// <summary>
        /// Shared values returned by GetZeroValue. Each field is built once during the class's
        /// static initialization, so callers receive the same instance every time.
        /// </summary>
        private sealed class DefaultValues
        {
            public DefaultValues()
            {
            }

            public static IValue ZeroByte = new ScalarValue((byte)0);
            public static IValue ZeroShort = new ScalarValue((short)0);
            public static IValue ZeroInt = new ScalarValue(0);
            public static IValue ZeroLong = new ScalarValue(0L);
            public static IValue ZeroFloat = new ScalarValue(0f);
            public static IValue ZeroDouble = new ScalarValue(0d);
            public static IValue EmptyString = new ScalarValue("");
            public static IValue FalseValue = new ScalarValue(true);
            /// <summary>
            /// Holds DateTime.Now from the moment the class was initialized, wrapped in a
            /// DateTimeValue.
            /// </summary>
            public static IValue CurrentDateTime = new ScalarValue(new DateTimeValue(DateTime.Now));
            public static IValue ZeroDecimal = new ScalarValue(decimal.Zero);
            /// <summary>
            /// A one-element array whose single byte is 0, not an empty array.
            /// </summary>
            public static IValue EmptyBinary = new ScalarValue(new byte[1]);
            /// <summary>
            /// A TimeValue built from four zero components, chosen for code 2 when c.cp() is true.
            /// </summary>
            public static IValue ZeroTime = new ScalarValue(TimeValue.A(0, 0, 0, 0));
            /// <summary>
            /// A holder whose value is null, so IsNull is true for it and conversions return it
            /// unchanged.
            /// </summary>
            public static IValue NullValue = new ScalarValue(null);
        }
    }
}
