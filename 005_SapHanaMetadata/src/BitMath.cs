/*
 * Bit-level arithmetic helpers plus small array and string utilities, all static and sharing no
 * state. Sign and leading-zero counting are built on UnsignedShiftRight, which emulates a logical
 * right shift one bit at a time. The remaining helpers resize, slice and fill arrays, combine two
 * 32-bit halves, compare longs as unsigned and compare substrings.
 */
namespace SapHana.Metadata
{
    internal sealed class BitMath
    {
        internal static int Signum(long value)
        {
            // An arithmetic shift by 63 gives -1 for negatives and 0 otherwise, and an unsigned
            // shift of the negation gives 1 only for positives, so 5 yields 0|1 = 1, -5 yields
            // -1|0 = -1 and 0 yields 0.
            return (int)(value >> 63 | UnsignedShiftRight(-value, 63));
        }
        internal static int CountLeadingZeros(int value)
        {
            if (value == 0)
            {
                return 32;
            }
            // This is a binary search over 16, 8, 4 and 2 bits, where count starts at 1 and the
            // final top bit is subtracted. For value 1, every test adds, so count is 31 and the
            // shifted top bit is 0, giving 31.
            int count = 1;
            if (UnsignedShiftRight(value, 16) == 0)
            {
                count += 16;
                value <<= 16;
            }
            if (UnsignedShiftRight(value, 24) == 0)
            {
                count += 8;
                value <<= 8;
            }
            if (UnsignedShiftRight(value, 28) == 0)
            {
                count += 4;
                value <<= 4;
            }
            if (UnsignedShiftRight(value, 30) == 0)
            {
                count += 2;
                value <<= 2;
            }
            count -= UnsignedShiftRight(value, 31);
            return count;
        }
        internal static int CountLeadingZeros(long value)
        {
            if (value == 0)
            {
                return 64;
            }
            int count = 1;
            // If the upper 32 bits are all zero, 32 is added and the same search continues on the
            // low half.
            int half = (int)UnsignedShiftRight(value, 32);
            if (half == 0)
            {
                count += 32;
                half = (int)(value);
            }
            if (UnsignedShiftRight(half, 16) == 0)
            {
                count += 16;
                half <<= 16;
            }
            if (UnsignedShiftRight(half, 24) == 0)
            {
                count += 8;
                half <<= 8;
            }
            if (UnsignedShiftRight(half, 28) == 0)
            {
                count += 4;
                half <<= 4;
            }
            if (UnsignedShiftRight(half, 30) == 0)
            {
                count += 2;
                half <<= 2;
            }
            count -= UnsignedShiftRight(half, 31);
            return count;
        }
        internal static T[] Resize<T>(T[] source, int newLength)
        {
            T[] result = (new T[newLength]);
            // When the array grows, the extra slots keep default values. When it shrinks, the tail
            // is dropped.
            System.Array.Copy(source, result, System.Math.Min(source.Length, newLength));
            return result;
        }
        internal static T[] CopyRange<T>(T[] source, int from, int to)
        {
            int length = to - from;
            if (length < 0)
            {
                throw (new System.Exception(from + " > " + to));
            }
            T[] result = new T[length];
            // The value of to may exceed the source length, and slots past the end of the source
            // stay default.
            System.Array.Copy(source, from, result, 0, System.Math.Min(source.Length - from, length));
            return result;
        }
        internal static void FillRange(int[] array, int fromIndex, int toIndex, int value)
        {
            CheckRange(array.Length, fromIndex, toIndex);
            for (int index = fromIndex; index < toIndex; index++)
            {
                array[index] = value;
            }
        }
        internal static void Fill(int[] array, int value)
        {
            for (int index = 0; index < array.Length; index++)
            {
                array[index] = value;
            }
        }
        internal static int UnsignedShiftRight(int value, int count)
        {
            // Masking the sign bit after each arithmetic shift feeds zeros in from the left, so -1
            // shifted by 31 gives 1. A count of 0 returns the value unchanged, and the cost grows
            // linearly with count.
            for (int step = 0; step < count; step++)
            {
                value >>= 1;
                value &= 0x7fffffff;
            }
            return value;
        }
        internal static long UnsignedShiftRight(long value, int count)
        {
            for (int step = 0; step < count; step++)
            {
                value >>= 1;
                value &= 0x7fffffffffffffffL;
            }
            return value;
        }
        internal static long ShiftRightUnsigned(long value, int count)
        {
            for (int step = 0; step < count; step++)
            {
                // This gives the same result as UnsignedShiftRight(long, int).
                value >>= 1;
                value &= 0x7fffffffffffffffL;
            }
            return value;
        }
        internal static long CombineHalves(long high, long low)
        {
            // The value of low must already be a non-negative 32-bit quantity, because any
            // sign-extended bits would overwrite the high half.
            return (high << 0x20) | low;
        }
        internal static bool IsUnsignedGreater(long left, long right)
        {
            // Adding long.MinValue flips the sign bit, which maps unsigned order onto signed
            // order. For example, -1 (all ones) becomes MaxValue and 1 becomes MinValue+1, so -1
            // is unsigned-greater than 1.
            return ((left + long.MinValue) > (right + long.MinValue));
        }
        private static void CheckRange(int length, int fromIndex, int toIndex)
        {
            // Equal indices pass the check, and the fill then writes nothing.
            if (fromIndex > toIndex)
            {
                throw (new System.Exception("fromIndex(" + fromIndex + ") > toIndex(" + toIndex + ")"));
            }
            if (fromIndex < 0)
            {
                throw (new System.IndexOutOfRangeException("" + fromIndex));
            }
            if (toIndex > length)
            {
                throw (new System.IndexOutOfRangeException("" + toIndex));
            }
        }
        internal static bool RegionMatches(string text, int offset, string other, int otherOffset, int length)
        {
            char[] textChars = text.ToCharArray();
            int textIndex = offset;
            char[] otherChars = other.ToCharArray();
            int otherIndex = otherOffset;
            // The long casts keep the length subtraction from overflowing. Negative offsets, or a
            // region running past either string, return false instead of throwing.
            if ((((otherOffset < 0) || (((offset < 0) || (((offset > (textChars.Length - (long)length)) || (otherOffset > (otherChars.Length - (long)length)))))))))
            {
                return false;
            }
            while ((length-- > 0))
            {
                if ((textChars[textIndex++] != otherChars[otherIndex++]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
