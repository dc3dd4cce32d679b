/*
 * Decodes fixed-width integers, floats, strings and a packed decimal from a byte source that
 * subclasses supply through ReadInto and the cursor members. Each instance read pulls its bytes
 * through ReadScratch, which reuses one 128-byte buffer per instance, and then builds the value by
 * shifting bytes in little- or big-endian order. The static Get helpers apply the same arithmetic
 * to a caller's array at an offset and move no cursor. Because the scratch buffer is shared, an
 * array that ReadScratch returns is valid only until the next read, and one instance must not be
 * read from two threads at once.
 */
using System;
using System.Text;
using System.Globalization;

namespace SapHana.Metadata
{
    internal abstract class BinaryReaderBase : IPacketReader
    {
        /// <summary>
        /// Shared buffer that ReadScratch hands out for reads of up to scratchSize bytes; every
        /// such read overwrites its contents.
        /// </summary>
        private byte[] scratch;
        private readonly int scratchSize = 128;

        public abstract void Mark();
        public abstract void Restore();
        public abstract void Seek(int position);
        public abstract int Remaining();
        public abstract bool HasRemaining();
        public abstract void Skip(int count);
        public abstract int ReadInto(byte[] buffer, int offset, int count);

        /// <summary>
        /// Field initializers run before this body, so scratchSize is already 128 when the buffer
        /// is sized.
        /// </summary>
        protected BinaryReaderBase()
        {
            scratch = new byte[scratchSize];
        }

        public int ReadBytesInto(byte[] buffer, int count)
        {
            return ReadInto(buffer, 0, count);
        }

        public virtual int ReadByte()
        {
            byte[] a = ReadScratch(1);
            return a[0] & 0xFF;
        }

        public int ReadUInt16LE()
        {
            byte[] a = ReadScratch(2);
            // Two bytes fill at most 16 bits of the int, so the result is never negative; for
            // example, bytes {0x34, 0x12} give 0x1234.
            return a[1] << 8 | a[0];
        }

        public int ReadUInt24LE()
        {
            byte[] a = ReadScratch(3);
            return a[2] << 16 | a[1] << 8 | a[0];
        }

        public int ReadInt32LE()
        {
            byte[] a = ReadScratch(4);
            // When a[3] has its top bit set, the shift by 24 reaches the sign bit, so results
            // above int.MaxValue come back negative, as a signed Int32.
            return a[3] << 24 | a[2] << 16 | a[1] << 8 | a[0];
        }

        public long ReadInt64LE()
        {
            byte[] a = ReadScratch(8);
            // The upper four bytes are widened to ulong before shifting because an int shift by 32
            // or more would wrap the shift count; the lower four go through uint so that the final
            // OR with low adds no sign extension.
            ulong high = (ulong)a[7] << 56 | (ulong)a[6] << 48 | (ulong)a[5] << 40 | (ulong)a[4] << 32;
            uint low = (uint)a[3] << 24 | (uint)a[2] << 16 | (uint)a[1] << 8 | a[0];
            return (long)high | low;
        }

        public float ReadSingleLE()
        {
            // BitConverter reads in the host's byte order, so this LE read and the reversed reads
            // in GetSingleBE and GetDoubleBE give the stated order on a little-endian host.
            return GetSingleLE(ReadScratch(4), 0);
        }

        public double ReadDoubleLE()
        {
            return GetDoubleLE(ReadScratch(8), 0);
        }

        public int ReadUInt16BE()
        {
            byte[] a = ReadScratch(2);
            return a[0] << 8 | a[1];
        }

        public int ReadUInt24BE()
        {
            byte[] a = ReadScratch(3);
            return a[0] << 16 | a[1] << 8 | a[2];
        }

        public int ReadInt32BE()
        {
            byte[] a = ReadScratch(4);
            return a[0] << 24 | a[1] << 16 | a[2] << 8 | a[3];
        }

        public long ReadInt64BE()
        {
            byte[] a = ReadScratch(8);
            ulong high = (ulong)a[0] << 56 | (ulong)a[1] << 48 | (ulong)a[2] << 40 | (ulong)a[3] << 32;
            uint low = (uint)a[4] << 24 | (uint)a[5] << 16 | (uint)a[6] << 8 | a[7];
            return (long)high | low;
        }

        public float ReadSingleBE()
        {
            return GetSingleBE(ReadScratch(4), 0);
        }

        public double ReadDoubleBE()
        {
            return GetDoubleBE(ReadScratch(8), 0);
        }

        public byte[] ReadByteArray(int count)
        {
            // The count that ReadBytesInto returns is not checked, so any bytes it does not fill
            // stay zero; a negative count throws OverflowException at the allocation.
            byte[] result = new byte[count];
            ReadBytesInto(result, count);
            return result;
        }

        public virtual string ReadString(int count, Encoding encoding)
        {
            // Up to 128 bytes are decoded straight from the shared scratch buffer, and the
            // resulting string does not depend on that buffer afterwards.
            return GetStringFrom(ReadScratch(count), 0, count, encoding);
        }

        public static float GetSingleLE(byte[] a, int offset)
        {
            return BitConverter.ToSingle(a, offset);
        }

        public static float GetSingleBE(byte[] a, int offset)
        {
            // ReverseBytes returns a new array, so the caller's array is left untouched and the
            // reversed copy is read from index 0.
            a = ReverseBytes(a, offset, 4);
            return BitConverter.ToSingle(a, 0);
        }

        public static double GetDoubleDefault(byte[] a)
        {
            return GetDoubleLE(a, 0);
        }

        public static double GetDoubleLE(byte[] a, int offset)
        {
            return BitConverter.ToDouble(a, offset);
        }

        public static double GetDoubleBE(byte[] a, int offset)
        {
            a = ReverseBytes(a, offset, 8);
            return BitConverter.ToDouble(a, 0);
        }

        public static int GetByteAt(byte[] a, int offset)
        {
            return a[offset] & 0xFF;
        }

        public static int GetUInt16LE(byte[] a, int offset)
        {
            return a[1 + offset] << 8 | a[offset];
        }

        public static int GetInt32LE(byte[] a, int offset)
        {
            return a[3 + offset] << 24 | a[2 + offset] << 16 | a[1 + offset] << 8 | a[offset];
        }

        public static long GetInt64LE(byte[] a, int offset)
        {
            ulong high = (ulong)a[7 + offset] << 56 | (ulong)a[6 + offset] << 48 | (ulong)a[5 + offset] << 40 | (ulong)a[4 + offset] << 32;
            uint low = (uint)a[3 + offset] << 24 | (uint)a[2 + offset] << 16 | (uint)a[1 + offset] << 8 | a[offset];
            return (long)high | low;
        }

        public static int GetUInt16BE(byte[] a, int offset)
        {
            return a[offset] << 8 | a[1 + offset];
        }

        public static int GetUInt24BE(byte[] a, int offset)
        {
            return a[offset] << 16 | a[1 + offset] << 8 | a[2 + offset];
        }

        public static int GetInt32BE(byte[] a, int offset)
        {
            return a[offset] << 24 | a[1 + offset] << 16 | a[2 + offset] << 8 | a[3 + offset];
        }

        /// <summary>
        /// Rebuilds a decimal from two 64-bit halves: a scale field taken from high, a sign from
        /// the top bit of high, and a 15-byte big-endian magnitude handed to BigNumber, whose text
        /// is used as the unscaled digits. The scale then places a decimal point: text 12345 with
        /// scale 2 becomes 123.45, scale 0 leaves 12345, scale -2 gives 1234500, scale 5 gives
        /// 0.12345 and scale 7 gives 0.0012345. decimal.Parse with the invariant culture converts
        /// the text and throws OverflowException for values outside the decimal range.
        /// </summary>
        public static decimal DecodeDecimal(long low, long high)
        {
            int exponentBias = 6176;
            long signMask = long.MinValue;
            int scale;
            // When both bits of the first mask are set, the exponent is read with the second mask
            // and a shift of 47; otherwise it is read with the third mask and a shift of 49. In
            // both cases the bias of 6176 is then subtracted.
            if ((high & 6917529027641081856L) == 6917529027641081856L)
            {
                scale = (int)((ulong)(high & 2305807824841605120L) >> 47) - exponentBias;
            }
            else
            {
                scale = (int)((ulong)(high & 9223231299366420480L) >> 49) - exponentBias;
            }
            // The stored exponent is negated so that a positive scale counts digits after the
            // decimal point.
            scale = -scale;
            bool negative = (high & signMask) == signMask;
            byte[] digits = new byte[15];
            long mask = 255L;
            string text;
            int textLength;
            // Bytes of low fill digits[14] down to digits[7], one byte per step as the mask moves
            // up eight bits, so the least significant byte lands in digits[14] and the array stays
            // big-endian.
            for (int index = 14; index >= 7; index--)
            {
                digits[index] = (byte)((ulong)(low & mask) >> ((14 - index) << 3));
                mask <<= 8;
            }
            mask = 255L;
            // The lower six bytes of high continue the magnitude in digits[6] down to digits[1].
            for (int index = 6; index >= 1; index--)
            {
                digits[index] = (byte)((ulong)(high & mask) >> ((6 - index) << 3));
                mask <<= 8;
            }
            mask = 281474976710656L;
            // digits[0] takes only the bits of high that this mask keeps, shifted down 48 places.
            digits[0] = (byte)((ulong)(high & mask) >> 48);
            text = new BigNumber(digits).ToString();
            textLength = text.Length;
            if (scale < textLength)
            {
                if (scale > 0)
                {
                    text = text.Insert(textLength - scale, ".");
                }
                else
                {
                    // A non-positive scale appends -scale zeros; at scale 0 the loop does not run
                    // and the text stays unchanged.
                    int zeros = -scale;
                    StringBuilder padding = new StringBuilder();
                    while (zeros-- > 0)
                    {
                        padding.Append("0");
                    }
                    text += padding.ToString();
                }
            }
            else if (scale == textLength)
            {
                text = text.Insert(0, "0.");
            }
            else
            {
                // Pads with scale minus textLength leading zeros before prefixing 0., so the
                // number of digits after the point equals scale.
                for (int zeros = scale - textLength; zeros > 0; zeros--)
                {
                    text = text.Insert(0, "0");
                }
                text = text.Insert(0, "0.");
            }
            if (negative)
            {
                text = text.Insert(0, "-");
            }
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        public static string GetStringFrom(byte[] a, int offset, int count, Encoding encoding)
        {
            // A null array yields a null string rather than an exception.
            if (a == null)
            {
                return null;
            }
            try
            {
                // Any failure while decoding, including a null encoding, is rethrown as
                // IOException with the original as its inner exception.
                return encoding.GetString(a, offset, count);
            }
            catch (Exception ex)
            {
                throw new System.IO.IOException(null, ex);
            }
        }

        public static byte[] ReverseBytes(byte[] a, int offset, int count)
        {
            byte[] result = new byte[count];
            for (int index = 0; index < count; index++)
            {
                // Copies count bytes from offset in reverse order; for example, offset 2 and count
                // 4 over {9,9,1,2,3,4} give {4,3,2,1}.
                result[index] = a[offset + count - 1 - index];
            }
            return result;
        }

        protected byte[] ReadScratch(int count)
        {
            // Reads that fit are served from the shared buffer, whose length stays 128, so only
            // its first count entries belong to this read; larger reads get a fresh array.
            if (count <= scratchSize)
            {
                ReadBytesInto(scratch, count);
                return scratch;
            }
            return ReadByteArray(count);
        }
    }
}
