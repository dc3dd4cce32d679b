/*
 * Filter for x86 code that converts the 4-byte operand after each call or jump opcode (byte 232 or
 * 233) between relative and absolute form, using the operand's stream position. position carries
 * the stream offset across Filter calls, and prevMask carries the recent-opcode pattern. Convert
 * returns how many bytes are finished, which stops up to 4 bytes short of the end, so FilterCoder
 * carries the remaining bytes into the next call.
 */
namespace SapHana.Metadata
{
    internal sealed class X86BranchConverter : FilterBase
    {
        /// <summary>
        /// Stream offset of data[0] for the next call.
        /// </summary>
        internal int position;
        internal int prevMask;

        public void Reset()
        {
            prevMask = 0;
            position = 0;
        }

        /// <summary>
        /// Each call converts from the current stream position and moves it forward only by the
        /// processed count, so carried-over bytes are converted at their true offset next time.
        /// </summary>
        public int Filter(byte[] data, int size, bool encoding)
        {
            int processed = Convert(data, size, position, prevMask, encoding);
            position += processed;
            return processed;
        }

        public byte[] GetCoderProperties()
        {
            return new byte[0];
        }

        public void SetCoderProperties(byte[] data)
        {
        }

        private static bool IsMsByte(int value)
        {
            value &= 255;
            return (value == 0 || value == 255);
        }

        private int Convert(byte[] data, int size, int ip, int state, bool encoding)
        {
            byte[] maskToAllowed = new byte[]{1, 1, 1, 0, 1, 0, 0, 0};
            byte[] maskToBitNumber = new byte[]{0, 1, 2, 2, 3, 3, 3, 3};
            int pos = 0;
            int prevPos;
            int mask = state & 7;
            // Fewer than 5 bytes cannot hold an opcode and its operand, so 0 is returned and
            // FilterCoder writes these bytes unchanged.
            if (size < 5)
            {
                return 0;
            }
            // ip becomes the position just after a 5-byte instruction at buffer offset 0, so ip +
            // pos is the base the relative operand is measured from. For example, with position
            // 1000, an opcode at pos 10 and operand 20, encoding gives 1000+5+10+20 = 1035.
            ip += 5;
            prevPos = -1;
            while (true)
            {
                int p = pos;
                // The scan stops 4 bytes before the end so the operand always lies inside the
                // buffer; masking with 254 clears the low bit, so both 232 and 233 match.
                int limit = size - 4;
                while (p < limit && (data[p] & 254) != 232)
                {
                    p++;
                }
                pos = p;
                if (p >= limit)
                {
                    break;
                }
                // prevPos becomes the distance from the previous candidate. mask records
                // candidates within the last 3 bytes, and a distance over 3 clears it.
                prevPos = pos - prevPos;
                if (prevPos > 3)
                {
                    mask = 0;
                }
                else
                {
                    mask = (mask << prevPos - 1 & 7);
                    if (mask != 0)
                    {
                        byte value = data[p + 4 - maskToBitNumber[mask]];
                        // A candidate is skipped, left unchanged with the scan moving one byte,
                        // when its mask pattern is disallowed or the byte at the mask's bit
                        // position is 0 or 255.
                        if (maskToAllowed[mask] == 0 || IsMsByte(value))
                        {
                            prevPos = pos;
                            mask = (mask << 1 & 7 | 1);
                            pos++;
                            continue;
                        }
                    }
                }
                prevPos = pos;
                // The operand is converted only when its high byte is 0 or 255; otherwise the
                // candidate is recorded in mask and the scan moves one byte.
                if (IsMsByte(data[p + 4]))
                {
                    // Builds the operand little-endian from bytes p+1 to p+4.
                    int src = (int)((data[p + 4] << 24 & 4278190080L) | (data[p + 3] << 16 & 16711680) | (data[p + 2] << 8 & 65280) | (data[p + 1] & 255));
                    int dest;
                    while (true)
                    {
                        if (encoding)
                        {
                            dest = ip + pos + src;
                        }
                        else
                        {
                            dest = src - (ip + pos);
                        }
                        // With no recent candidates, the first result is used. Otherwise, while
                        // the byte of dest that the mask selects is 0 or 255, src is XORed with a
                        // low-bit mask and the conversion is repeated.
                        if (mask == 0)
                        {
                            break;
                        }
                        int index = maskToBitNumber[mask] * 8;
                        if (!IsMsByte(dest >> 24 - index & 255))
                        {
                            break;
                        }
                        src = dest ^ (1 << 32 - index) - 1;
                    }
                    // The high byte is rewritten as 0 or 255 from bit 24 of dest, and the low
                    // three bytes are stored little-endian. The scan then resumes after the 5-byte
                    // instruction.
                    data[p + 4] = (byte)(~((dest >> 24 & 1) - 1) & 255);
                    data[p + 3] = (byte)(dest >> 16 & 255);
                    data[p + 2] = (byte)(dest >> 8 & 255);
                    data[p + 1] = (byte)(dest & 255);
                    pos += 5;
                }
                else
                {
                    mask = (mask << 1 & 7 | 1);
                    pos++;
                }
            }
            // Carries mask into prevMask with the same shift rule as in the loop, measured from
            // the last candidate to the returned position, so the next call continues the pattern.
            prevPos = pos - prevPos;
            this.prevMask = ((prevPos > 3) ? 0 : (mask << prevPos - 1 & 7));
            return pos;
        }
    }
}
