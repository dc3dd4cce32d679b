/*
 * Encodes and decodes typed values for the wire, with a numeric type code choosing each layout.
 * WriteValue writes a type byte, or type code plus 128 for null, then the value, and GetValueSize
 * predicts the same count. Strings go through a per-char UTF-8 encoder behind a 1-, 3- or 5-byte
 * length indicator. ReadDefinition walks a stream, recording where each value's data starts and
 * how long it is. ReadValue later decodes a value from a byte array after IsNull checks the
 * per-type null markers. Date types convert integer counts to and from DateTimeValue around a
 * shared Epoch.
 */
using System;
using System.Text;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal sealed class ValueCodec
    {
        private ValueCodec()
        {
        }

        /// <summary>
        /// Counts bytes per UTF-16 char with the same thresholds as WriteUtf8Char, so a surrogate
        /// pair counts 6 rather than 4. For example, "aé€" gives 1 + 2 + 3 = 6.
        /// </summary>
        public static int Utf8ByteCount(string text)
        {
            int count = 0;
            int i = 0;
            int length = text.Length;
            while (i < length)
            {
                char c = text[i];
                if (c < '\u0080')
                {
                    count++;
                }
                else if (c < '\u0800')
                {
                    count += 2;
                }
                else
                {
                    count += 3;
                }
                i++;
            }
            return count;
        }

        /// <summary>
        /// Encodes one char on its own into 1 to 3 bytes and returns how many it wrote. Chars at
        /// U+0800 and above, including each surrogate half, always take 3 bytes. For 'é' (0xE9) the
        /// bytes are 0xC0 | (0xE9 &gt;&gt; 6 = 3) = 0xC3 and 0x80 | (0xE9 &amp; 0x3F = 0x29) =
        /// 0xA9.
        /// </summary>
        private static int WriteUtf8Char(char ch, IPacketWriter writer)
        {
            int count = 0;
            if (ch < '\u0080')
            {
                writer.ac((byte)(ch & '\u007f'));
                count++;
            }
            else if (ch < '\u0800')
            {
                writer.ac((byte)((ch >> 6 & '\u001f') | '\u00c0'));
                writer.ac((byte)((ch & '?') | '\u0080'));
                count += 2;
            }
            else
            {
                writer.ac((byte)((ch >> 12 & '\u000f') | '\u00e0'));
                writer.ac((byte)((ch >> 6 & '?') | '\u0080'));
                writer.ac((byte)((ch & '?') | '\u0080'));
                count += 3;
            }
            return count;
        }

        /// <summary>
        /// Returns the byte count WriteUtf8Char would produce for ch, so Utf8StringSize predicts
        /// exactly what WriteUtf8String writes.
        /// </summary>
        public static int Utf8CharSize(char ch)
        {
            int count = 0;
            if (ch < '\u0080')
            {
                count++;
            }
            else if (ch < '\u0800')
            {
                count += 2;
            }
            else
            {
                count += 3;
            }
            return count;
        }

        /// <summary>
        /// Writes each char through WriteUtf8Char and returns the total byte count; no length
        /// prefix is written here.
        /// </summary>
        public static int WriteUtf8String(IPacketWriter writer, string text)
        {
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                count += ValueCodec.WriteUtf8Char(ch, writer);
            }
            return count;
        }

        public static int Utf8StringSize(string text)
        {
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                count += ValueCodec.Utf8CharSize(ch);
            }
            return count;
        }

        /// <summary>
        /// Unlike the other string writers, the length comes from Encoding.UTF8 and the text goes
        /// through writer.T with Encoding.UTF8. The returned total adds 2 for the prefix passed to
        /// aQ, and OptionValueCodec returns it unchanged.
        /// </summary>
        public static int WriteLengthPrefixedString(IPacketWriter writer, string text)
        {
            writer.aQ(Encoding.UTF8.GetByteCount(text));
            return 2 + writer.T(text, Encoding.UTF8);
        }

        /// <summary>
        /// A zero length gives "" without touching bytes. Otherwise the char buffer is sized to the
        /// smaller of length and the bytes left after offset, which is enough because each decoded
        /// char uses at least one byte. The string is then cut to the chars actually decoded.
        /// </summary>
        public static string DecodeUtf8(byte[] bytes, int offset, int length)
        {
            string result;
            if (length == 0)
            {
                result = "";
            }
            else
            {
                // When offset lies past the array end the difference is negative and is clamped to
                // 0, giving an empty buffer and an empty string.
                int available = Math.Max(bytes.Length - offset, 0);
                char[] array = new char[Math.Min(length, available)];
                int charCount = ValueCodec.DecodeUtf8Chars(bytes, offset, length, array, 0, array.Length);
                result = new string(array, 0, charCount);
            }
            return result;
        }

        private static int DecodeUtf8Chars(byte[] bytes, int offset, int length, char[] chars, int charOffset, int charLength)
        {
            int index = offset;
            // end is clamped to the array end when length overruns it, so a short array decodes
            // what is there instead of throwing.
            int end = (length > bytes.Length - offset) ? bytes.Length : offset + length;
            int charIndex = charOffset;
            int charEnd = Math.Min(charOffset + charLength, chars.Length);
            // The loop stops at whichever runs out first, input bytes or char slots.
            while (index < end && charIndex < charEnd)
            {
                byte b = bytes[index];
                if ((b & 128) == 0)
                {
                    chars[charIndex] = (char)b;
                    index++;
                }
                else if ((b & 224) == 192)
                {
                    // A lead byte whose continuation bytes lie at or past end stops decoding, so
                    // the partial sequence is dropped.
                    if (index + 1 >= end)
                    {
                        break;
                    }
                    byte b2 = bytes[index + 1];
                    // Two-byte decode: for 0xC3 0xA9, (0x03 << 6) + 0x29 = 0xE9, which is 'é'.
                    chars[charIndex] = (char)((ushort)((b & 31) << 6) + (ushort)(b2 & 63));
                    index += 2;
                }
                else if ((b & 240) == 224)
                {
                    if (index + 2 >= end)
                    {
                        break;
                    }
                    byte b2 = bytes[index + 1];
                    byte b3 = bytes[index + 2];
                    // Three-byte decode: for 0xE2 0x82 0xAC, (0x2 << 12) + (0x02 << 6) + 0x2C =
                    // 0x20AC.
                    chars[charIndex] = (char)((ushort)((b & 15) << 12) + (ushort)((b2 & 63) << 6) + (ushort)(b3 & 63));
                    index += 3;
                }
                charIndex++;
            }
            // Returns the number of chars written, which DecodeUtf8 uses as the string length.
            return charIndex - charOffset;
        }

        /// <summary>
        /// offset points at the value's leading byte, which IsNull inspects; if the value is not
        /// null, offset moves past it and the value is read from there. Null values return null.
        /// length is used only by the string and binary cases, and zeroIsNull only by IsNull for
        /// the date-count types.
        /// </summary>
        public static object ReadValue(int typeCode, byte[] bytes, int offset, int length, bool zeroIsNull)
        {
            object result = null;
            if (!ValueCodec.IsNull(typeCode, bytes, offset, zeroIsNull))
            {
                offset++;
                switch (typeCode)
                {
                    case 1:
                        result = BinaryReaderBase.GetByteAt(bytes, offset);
                        break;
                    case 2:
                        int shortValue = BinaryReaderBase.GetUInt16LE(bytes, offset);
                        // The unsigned 16-bit read is folded into the signed range, so 65535
                        // becomes -1 and 32768 becomes -32768.
                        result = (short)((shortValue > 32767) ? (shortValue - 65536) : shortValue);
                        break;
                    case 3:
                        result = BinaryReaderBase.GetInt32LE(bytes, offset);
                        break;
                    case 4:
                        result = BinaryReaderBase.GetInt64LE(bytes, offset);
                        break;
                    case 5:
                        long low = BinaryReaderBase.GetInt64LE(bytes, offset);
                        long high = BinaryReaderBase.GetInt64LE(bytes, offset + 8);
                        result = BinaryReaderBase.DecodeDecimal(low, high);
                        break;
                    case 6:
                        result = BinaryReaderBase.GetSingleLE(bytes, offset);
                        break;
                    case 7:
                        result = BinaryReaderBase.GetDoubleLE(bytes, offset);
                        break;
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 29:
                    case 30:
                    case 52:
                        // String types decode length bytes from offset as UTF-8; DecodeUtf8 clamps
                        // a length that runs past the array instead of throwing.
                        result = ValueCodec.DecodeUtf8(bytes, offset, length);
                        break;
                    case 12:
                    case 13:
                    case 33:
                    case 74:
                    case 75:
                        {
                            // Binary types are copied into a fresh array of exactly length bytes,
                            // after CheckRange rejects a negative length or one that runs past the
                            // array.
                            ValueCodec.CheckRange(bytes, offset, length);
                            byte[] array = new byte[length];
                            BufferUtils.H(bytes, offset, array, 0, length);
                            result = array;
                            break;
                        }
                    case 14:
                        // The date layout is 5 bytes: a 16-bit year at +0, a month byte at +2 and
                        // a 16-bit day field at +3.
                        int year = BinaryReaderBase.GetUInt16LE(bytes, offset);
                        int month = BinaryReaderBase.GetByteAt(bytes, offset + 2);
                        int day = BinaryReaderBase.GetUInt16LE(bytes, offset + 3);
                        result = new DateTimeValue(year, month, day);
                        break;
                    case 15:
                        // The time layout is 4 bytes: an hour byte, a minute byte, then a 16-bit
                        // seconds field; the date fields stay 0.
                        int hour = BinaryReaderBase.GetByteAt(bytes, offset);
                        int minute = BinaryReaderBase.GetByteAt(bytes, offset + 1);
                        int second = BinaryReaderBase.GetUInt16LE(bytes, offset + 2);
                        result = new DateTimeValue(0, 0, 0, hour, minute, second);
                        break;
                    case 16:
                        {
                            // A timestamp is 9 bytes: the first 5 form a date value and the next 4
                            // a time value, matching the lengths ReadDefinition gives types 14, 15
                            // and 16.
                            byte[] dateBytes = new byte[5];
                            byte[] timeBytes = new byte[4];
                            BufferUtils.H(bytes, offset, dateBytes, 0, 5);
                            BufferUtils.H(bytes, offset + 5, timeBytes, 0, 4);
                            // Offset -1 makes IsNull's offset + 1 reads land on byte 0 of each
                            // slice, and ReadValue's own increment then starts decoding at 0. A
                            // null half is dropped, and two null halves give null.
                            DateTimeValue date = (DateTimeValue)ValueCodec.ReadValue(14, dateBytes, -1, 0, zeroIsNull);
                            DateTimeValue time = (DateTimeValue)ValueCodec.ReadValue(15, timeBytes, -1, 0, zeroIsNull);
                            if (date != null && time != null)
                            {
                                result = new DateTimeValue(date.A(), date.F(), date.D(), time.vU(), time.vq(), time.vY(), time.vM());
                            }
                            else if (date != null)
                            {
                                result = date;
                            }
                            else if (time != null)
                            {
                                result = time;
                            }
                            else
                            {
                                result = null;
                            }
                            break;
                        }
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                        throw ErrorMessages.CreateException("", "The data type '{0}' is not supported.", new object[]
                        {
                            typeCode
                        });
                    case 25:
                    case 26:
                    case 51:
                    case 53:
                        result = ValueCodec.DecodeUtf8(bytes, offset, length);
                        break;
                    case 27:
                        {
                            ValueCodec.CheckRange(bytes, offset, length);
                            byte[] array = new byte[length];
                            BufferUtils.H(bytes, offset, array, 0, length);
                            result = array;
                            break;
                        }
                    case 28:
                        // Any non-zero byte decodes as true.
                        result = BinaryReaderBase.GetByteAt(bytes, offset) != 0;
                        break;
                    case 31:
                    case 32:
                        throw new Exception("no support type " + typeCode);
                    case 34:
                    case 35:
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                    case 40:
                    case 41:
                    case 42:
                    case 43:
                    case 44:
                    case 45:
                    case 46:
                    case 54:
                    case 56:
                    case 65:
                    case 66:
                    case 71:
                    case 72:
                    case 73:
                    case 76:
                    case 77:
                    case 78:
                    case 79:
                    case 80:
                        throw new Exception("no support type " + typeCode);
                    case 47:
                    case 48:
                    case 50:
                        throw new Exception("no support type " + typeCode);
                    case 55:
                        // Type 55 skips one more byte after the leading byte and decodes length -
                        // 1 bytes, so that byte is not part of the text.
                        result = ValueCodec.DecodeUtf8(bytes, offset + 1, length - 1);
                        break;
                    case 61:
                        // Types 61 to 64 hold integer counts that the From* helpers below turn
                        // into DateTimeValue.
                        result = ValueCodec.FromLongDate(BinaryReaderBase.GetInt64LE(bytes, offset));
                        break;
                    case 62:
                        result = ValueCodec.FromSecondDate(BinaryReaderBase.GetInt64LE(bytes, offset));
                        break;
                    case 63:
                        result = ValueCodec.FromDayDate(BinaryReaderBase.GetInt32LE(bytes, offset));
                        break;
                    case 64:
                        result = ValueCodec.FromSecondTime(BinaryReaderBase.GetInt32LE(bytes, offset));
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// A leading byte of 255 or 0 means there are no entries and gives an empty collection. Any
        /// other byte is followed by a length that gives the entry count. Each entry is read in
        /// order with the same type code, leaving the stream after the last one.
        /// </summary>
        public static PacketHeaderCollection ReadDefinitions(int typeCode, ReplyStream stream)
        {
            int count = 0;
            int indicator = stream.ReadByte();
            if (indicator != 255 && indicator != 0)
            {
                count = ByteReader.ReadLength(stream);
            }
            PacketHeader[] array = new PacketHeader[count];
            for (int j = 0; j < count; j++)
            {
                array[j] = new PacketHeader();
                ValueCodec.ReadDefinition(typeCode, stream, array[j]);
            }
            return new PacketHeaderCollection(array);
        }

        /// <summary>
        /// Records in header where one value's data starts (the stream position passed to SetKind)
        /// and how many bytes it spans, then seeks the stream past it. Only types 25 to 27 can
        /// return true, when their options byte lacks the 4 flag; every other path returns false.
        /// </summary>
        public static bool ReadDefinition(int typeCode, ReplyStream stream, PacketHeader header)
        {
            bool result = false;
            int length = 0;
            int indicator = 0;
            switch (typeCode)
            {
                case 1:
                    indicator = stream.ReadByte();
                    // Fixed-width integer types start with an indicator byte: 0 records a zero
                    // length, and any other value records the full width of 1, 2, 4 or 8 bytes.
                    header.SetKind(stream.GetPosition());
                    if (indicator != 0)
                    {
                        header.SetLength(1);
                    }
                    else
                    {
                        header.SetLength(0);
                    }
                    break;
                case 2:
                    indicator = stream.ReadByte();
                    header.SetKind(stream.GetPosition());
                    if (indicator != 0)
                    {
                        header.SetLength(2);
                    }
                    else
                    {
                        header.SetLength(0);
                    }
                    break;
                case 3:
                    indicator = stream.ReadByte();
                    header.SetKind(stream.GetPosition());
                    if (indicator != 0)
                    {
                        header.SetLength(4);
                    }
                    else
                    {
                        header.SetLength(0);
                    }
                    break;
                case 4:
                    indicator = stream.ReadByte();
                    header.SetKind(stream.GetPosition());
                    if (indicator != 0)
                    {
                        header.SetLength(8);
                    }
                    else
                    {
                        header.SetLength(0);
                    }
                    break;
                case 5:
                    // Types 5, 6 and 7 have no indicator byte, so their data starts at the current
                    // position with a fixed 16, 4 or 8 bytes.
                    header.SetKind(stream.GetPosition());
                    header.SetLength(16);
                    break;
                case 6:
                    header.SetKind(stream.GetPosition());
                    header.SetLength(4);
                    break;
                case 7:
                    header.SetKind(stream.GetPosition());
                    header.SetLength(8);
                    break;
                case 8:
                case 9:
                case 10:
                case 11:
                case 29:
                case 30:
                    indicator = stream.ReadByte();
                    // For variable-length types, 255 means null with length 0, and 246 is followed
                    // by an unsigned 16-bit length. 247 is followed by a 32-bit length, 0 to 245
                    // is the length itself, and 248 to 254 throw. For example, 246 followed by
                    // 0x2C 0x01 gives 300.
                    if (indicator == 255)
                    {
                        header.SetKind(stream.GetPosition());
                    }
                    else if (indicator == 246)
                    {
                        length = stream.ReadUInt16LE();
                    }
                    else if (indicator == 247)
                    {
                        length = stream.ReadInt32LE();
                    }
                    else
                    {
                        if (indicator > 245)
                        {
                            throw new Exception("Unexpected length indicator: " + indicator);
                        }
                        length = indicator;
                    }
                    // The data position is recorded after any length bytes; for 255 both SetKind
                    // calls record the same position.
                    header.SetKind(stream.GetPosition());
                    header.SetLength(length);
                    break;
                case 12:
                case 13:
                case 74:
                case 75:
                    indicator = stream.ReadByte();
                    if (indicator == 255)
                    {
                        header.SetKind(stream.GetPosition());
                    }
                    else if (indicator == 246)
                    {
                        length = stream.ReadUInt16LE();
                    }
                    else if (indicator == 247)
                    {
                        length = stream.ReadInt32LE();
                    }
                    else
                    {
                        if (indicator > 245)
                        {
                            throw new Exception("Unexpected length indicator: " + indicator);
                        }
                        length = indicator;
                    }
                    header.SetKind(stream.GetPosition());
                    header.SetLength(length);
                    break;
                case 14:
                    header.SetKind(stream.GetPosition());
                    header.SetLength(5);
                    break;
                case 15:
                    header.SetKind(stream.GetPosition());
                    header.SetLength(4);
                    break;
                case 16:
                    header.SetKind(stream.GetPosition());
                    header.SetLength(9);
                    break;
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                    throw ErrorMessages.CreateException("", "The data type '{0}' is not supported.", new object[]
                    {
                        typeCode
                    });
                case 25:
                case 26:
                case 27:
                    {
                        // Types 25 to 27 carry a descriptor: a half-size field, then an options
                        // byte whose 1 flag marks null.
                        ByteReader.ReadHalf(stream);
                        int options = stream.ReadByte();
                        bool isNull = (options & 1) == 1;
                        if (isNull)
                        {
                            header.SetKind(stream.GetPosition());
                            header.SetLength(0);
                        }
                        else
                        {
                            ByteReader.ReadFieldCount(stream);
                            ByteReader.ReadLongValue(stream);
                            // The second long is kept as the count and the 8 bytes after it as
                            // data; the earlier field count and long are read only to skip them.
                            int count = (int)ByteReader.ReadLongValue(stream);
                            byte[] data = stream.ReadByteArray(8);
                            length = ByteReader.ReadLength(stream);
                            header.SetKind(stream.GetPosition());
                            header.SetLength(length);
                            header.SetCount(count);
                            header.SetData(data);
                            // true means the options byte lacked the 4 flag.
                            result = ((options & 4) != 4);
                        }
                        break;
                    }
                case 28:
                    header.SetKind(stream.GetPosition());
                    header.SetLength(1);
                    break;
                case 31:
                case 32:
                    throw new Exception("no support type " + typeCode);
                case 33:
                    {
                        indicator = stream.ReadByte();
                        if (indicator == 255)
                        {
                            header.SetKind(stream.GetPosition());
                            header.SetLength(0);
                        }
                        else
                        {
                            // For type 33 the indicator byte is itself the first byte of a
                            // two-byte length, combined with the next byte by
                            // ByteReader.ReadShort; only 255 in that first byte marks null.
                            length = ByteReader.ReadShort(new byte[]
                            {
                                (byte)indicator,
                                (byte)stream.ReadByte()
                            }, 0);
                            header.SetKind(stream.GetPosition());
                            header.SetLength(length);
                        }
                        break;
                    }
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                case 39:
                case 40:
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                case 54:
                case 56:
                case 65:
                case 66:
                case 71:
                case 72:
                case 73:
                case 76:
                case 77:
                case 78:
                case 79:
                case 80:
                    throw new Exception("no support type " + typeCode);
                case 47:
                case 48:
                case 50:
                    throw new Exception("no support type " + typeCode);
                case 52:
                    indicator = stream.ReadByte();
                    if (indicator == 255)
                    {
                        header.SetKind(stream.GetPosition());
                    }
                    else if (indicator == 246)
                    {
                        length = stream.ReadUInt16LE();
                    }
                    else if (indicator == 247)
                    {
                        length = stream.ReadInt32LE();
                    }
                    else
                    {
                        if (indicator > 245)
                        {
                            throw new Exception("Unexpected length indicator: " + indicator);
                        }
                        length = indicator;
                    }
                    header.SetKind(stream.GetPosition());
                    header.SetLength(length);
                    break;
                case 51:
                case 53:
                    {
                        // Types 51 and 53 read the same descriptor layout as types 25 to 27 but
                        // keep only the length; the count and data are discarded and the result
                        // stays false.
                        ByteReader.ReadHalf(stream);
                        indicator = stream.ReadByte();
                        bool isNull = (indicator & 1) == 1;
                        if (isNull)
                        {
                            header.SetKind(stream.GetPosition());
                            header.SetLength(0);
                        }
                        else
                        {
                            ByteReader.ReadFieldCount(stream);
                            ByteReader.ReadLongValue(stream);
                            ByteReader.ReadLongValue(stream);
                            stream.ReadByteArray(8);
                            length = ByteReader.ReadLength(stream);
                            header.SetKind(stream.GetPosition());
                            header.SetLength(length);
                        }
                        break;
                    }
                case 55:
                    indicator = stream.ReadByte();
                    if (indicator == 255)
                    {
                        header.SetKind(stream.GetPosition());
                    }
                    else if (indicator == 246)
                    {
                        length = stream.ReadUInt16LE();
                    }
                    else if (indicator == 247)
                    {
                        length = stream.ReadInt32LE();
                    }
                    else
                    {
                        if (indicator > 245)
                        {
                            throw new Exception("Unexpected length indicator: " + indicator);
                        }
                        length = indicator;
                    }
                    header.SetKind(stream.GetPosition());
                    header.SetLength(length);
                    break;
                case 61:
                case 62:
                    header.SetKind(stream.GetPosition());
                    header.SetLength(8);
                    break;
                case 63:
                case 64:
                    header.SetKind(stream.GetPosition());
                    header.SetLength(4);
                    break;
                default:
                    break;
            }
            // A 32-bit length read after indicator 247 can be negative, and it is rejected before
            // seeking.
            if (length < 0)
            {
                throw new Exception("Unexpected length: " + length);
            }
            // The seek target is the data start plus the length, so a null value leaves the stream
            // just after its indicator. For type codes with no case, the header's existing values
            // decide the target.
            stream.Seek(header.GetKind() + header.GetLength());
            return result;
        }

        /// <summary>
        /// Throws when offset or length is negative or the value would pass the array end. The
        /// check compares length with bytes.Length - offset, so a huge length cannot wrap the sum.
        /// For a 10-byte array at offset 8, length 2 passes and length 3 throws.
        /// </summary>
        private static void CheckRange(byte[] bytes, int offset, int length)
        {
            if (offset < 0 || length < 0 || length > bytes.Length - offset)
            {
                throw new Exception("Invalid value length: " + length);
            }
        }

        /// <summary>
        /// Writes one value as a type byte plus its encoding and returns the bytes written, type
        /// byte included. A null value of any type code becomes the single byte typeCode + 128, for
        /// example 131 for a null type 3. GetValueSize must return the same numbers.
        /// </summary>
        public static int WriteValue(int typeCode, object value, IPacketWriter writer)
        {
            int result;
            if (value == null)
            {
                writer.ac(typeCode + 128);
                result = 1;
            }
            else
            {
                writer.ac(typeCode);
                if (1 == typeCode)
                {
                    // Type 1 writes the byte through ac, and the value is converted to short, so a
                    // boxed byte or short is accepted here.
                    writer.ac(Convert.ToInt16(value));
                    result = 2;
                }
                else if (2 == typeCode)
                {
                    ByteWriter.WriteRawInt(writer, (short)value);
                    // Each fixed result is the type byte plus the value width, here 1 + 2 = 3; the
                    // same totals appear in GetValueSize.
                    result = 3;
                }
                else if (3 == typeCode)
                {
                    ByteWriter.WriteInt8(writer, (int)value);
                    result = 5;
                }
                else if (4 == typeCode)
                {
                    ByteWriter.WriteLong(writer, (long)value);
                    result = 9;
                }
                else if (5 == typeCode)
                {
                    // Convert.ToDecimal accepts any convertible number. The low and then the high
                    // long from DecimalBits.ToBitParts follow the type byte, for 1 + 8 + 8 = 17
                    // bytes.
                    long[] array = ValueCodec.DecimalBits.ToBitParts(Convert.ToDecimal(value));
                    ByteWriter.WriteLong(writer, array[0]);
                    ByteWriter.WriteLong(writer, array[1]);
                    result = 17;
                }
                else if (6 == typeCode)
                {
                    writer.ag((float)value);
                    result = 5;
                }
                else if (7 == typeCode)
                {
                    writer.aU((double)value);
                    result = 9;
                }
                else if (29 == typeCode || 30 == typeCode || 11 == typeCode || 10 == typeCode || 8 == typeCode || 9 == typeCode)
                {
                    // Non-string values are written via ToString(). The indicator is sized from
                    // the same per-char count that WriteUtf8String then writes, so "abc" gives 1 +
                    // 1 + 3 = 5 and a 300-byte text gives 1 + 3 + 300 = 304.
                    string text = (value is string) ? ((string)value) : value.ToString();
                    int byteCount = ValueCodec.Utf8ByteCount(text);
                    int indicatorSize = ValueCodec.LengthIndicatorSize(byteCount);
                    ValueCodec.WriteLengthIndicator(byteCount, writer);
                    result = 1 + indicatorSize + ValueCodec.WriteUtf8String(writer, text);
                }
                else if (12 == typeCode)
                {
                    byte[] array2 = (byte[])value;
                    // Binary values use the same indicator scheme with the raw array length.
                    int byteCount = array2.Length;
                    int indicatorSize = ValueCodec.LengthIndicatorSize(byteCount);
                    ValueCodec.WriteLengthIndicator(byteCount, writer);
                    writer.ar(array2);
                    result = 1 + indicatorSize + byteCount;
                }
                else if (61 == typeCode)
                {
                    long longValue = ValueCodec.NullLongDate;
                    if (value != null)
                    {
                        // Types 61 to 63 write the count produced by the To* helpers below.
                        longValue = ValueCodec.ToLongDate((DateTimeValue)value);
                    }
                    writer.ap(longValue);
                    result = 9;
                }
                else if (62 == typeCode)
                {
                    long longValue = ValueCodec.NullSecondDate;
                    if (value != null)
                    {
                        longValue = ValueCodec.ToSecondDate((DateTimeValue)value);
                    }
                    writer.ap(longValue);
                    result = 9;
                }
                else if (63 == typeCode)
                {
                    int intValue = 3652062;
                    if (value != null)
                    {
                        intValue = ValueCodec.ToDayDate((DateTimeValue)value);
                    }
                    writer.aT(intValue);
                    result = 5;
                }
                else
                {
                    if (64 == typeCode)
                    {
                        // For type 64 only DateTimeValue and TimeValue are converted; any other
                        // non-null value is written as 86402, which IsNull reads back as null.
                        int intValue = 86402;
                        if (value is DateTimeValue)
                        {
                            intValue = ValueCodec.DateTimeToSecondTime((DateTimeValue)value);
                        }
                        else if (value is TimeValue)
                        {
                            intValue = ValueCodec.TimeToSecondTime((TimeValue)value);
                        }
                        writer.aT(intValue);
                        return 5;
                    }
                    // Any other type code with a non-null value throws, while a null value was
                    // already written above as typeCode + 128 without this check.
                    throw ErrorMessages.CreateException(null, "The data type '{0}' is not supported.", new object[]
                    {
                        typeCode
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the byte count WriteValue would produce for the same arguments, without writing.
        /// The two mirror each other case by case, so a change to one needs the same change in the
        /// other. A null value gives 1 whatever the type code, matching the single null byte.
        /// </summary>
        public static int GetValueSize(int typeCode, object value, IPacketWriter writer)
        {
            int result;
            if (value == null)
            {
                result = 1;
            }
            else if (1 == typeCode)
            {
                result = 2;
            }
            else if (2 == typeCode)
            {
                result = 3;
            }
            else if (3 == typeCode)
            {
                result = 5;
            }
            else if (4 == typeCode)
            {
                result = 9;
            }
            else if (5 == typeCode)
            {
                result = 17;
            }
            else if (6 == typeCode)
            {
                result = 5;
            }
            else if (7 == typeCode)
            {
                result = 9;
            }
            else if (29 == typeCode || 30 == typeCode || 11 == typeCode || 10 == typeCode || 8 == typeCode || 9 == typeCode)
            {
                string text = (value is string) ? ((string)value) : value.ToString();
                int indicatorSize = ValueCodec.LengthIndicatorSize(ValueCodec.Utf8ByteCount(text));
                // Utf8StringSize applies the same per-char widths as WriteUtf8String, so the
                // prediction matches the written size.
                result = 1 + indicatorSize + ValueCodec.Utf8StringSize(text);
            }
            else if (12 == typeCode)
            {
                int byteCount = ((byte[])value).Length;
                int indicatorSize = ValueCodec.LengthIndicatorSize(byteCount);
                result = 1 + indicatorSize + byteCount;
            }
            else if (61 == typeCode)
            {
                result = 9;
            }
            else if (62 == typeCode)
            {
                result = 9;
            }
            else if (63 == typeCode)
            {
                result = 5;
            }
            else if (64 == typeCode)
            {
                result = 5;
            }
            else
            {
                throw ErrorMessages.CreateException(null, "The data type '{0}' is not supported.", new object[]
                {
                    typeCode
                });
            }
            return result;
        }

        /// <summary>
        /// Writes a length indicator and then the UTF-8 bytes, and returns both sizes together.
        /// Unlike WriteValue it writes no type byte, so "abc" returns 1 + 3 = 4.
        /// </summary>
        public static int WriteStringWithLength(IPacketWriter writer, string text)
        {
            int byteCount = ValueCodec.Utf8ByteCount(text);
            int result = ValueCodec.LengthIndicatorSize(byteCount);
            ValueCodec.WriteLengthIndicator(byteCount, writer);
            result += ValueCodec.WriteUtf8String(writer, text);
            return result;
        }

        /// <summary>
        /// Lengths up to 245 fit in the single byte. Up to 32767 the marker 246 precedes
        /// aQ(length), and larger lengths use the marker 247 and aT(length). ReadDefinition reads
        /// the 246 and 247 markers back.
        /// </summary>
        private static void WriteLengthIndicator(int length, IPacketWriter writer)
        {
            if (length <= 245)
            {
                writer.ac(length);
            }
            else if (length <= 32767)
            {
                writer.ac(246);
                writer.aQ(length);
            }
            else
            {
                writer.ac(247);
                writer.aT(length);
            }
        }

        /// <summary>
        /// Returns 1, 3 or 5 for the same thresholds as WriteLengthIndicator: 245 gives 1, 246
        /// gives 3 and 32768 gives 5.
        /// </summary>
        public static int LengthIndicatorSize(int length)
        {
            int result;
            if (length <= 245)
            {
                result = 1;
            }
            else if (length <= 32767)
            {
                result = 3;
            }
            else
            {
                result = 5;
            }
            return result;
        }

        /// <summary>
        /// Reads the parameter in 1024-byte chunks until ReadValue returns 0 or less, passes each
        /// chunk with its actual length to buffer.q, and returns buffer.q().
        /// </summary>
        public static byte[] ReadAllBytes(QueryParameter parameter)
        {
            ContentBuffer buffer = new ContentBuffer();
            byte[] array = new byte[1024];
            for (int i = parameter.ReadValue(array, 0, array.Length); i > 0; i = parameter.ReadValue(array, 0, array.Length))
            {
                buffer.q(array, 0, i);
            }
            return buffer.q();
        }

        /// <summary>
        /// The stored count is one more than the seconds past midnight, so 1 maps to Epoch itself
        /// and 3601 to one hour after it; the result carries Epoch's date.
        /// </summary>
        private static DateTimeValue FromSecondTime(int value)
        {
            long milliseconds = (value - 1) * 1000L;
            return new DateTimeValue(ValueCodec.Epoch.AddMilliseconds(milliseconds));
        }

        /// <summary>
        /// Inverse of FromSecondTime for a TimeValue: 01:00:00 gives 3601 and 23:59:59 gives 86400.
        /// </summary>
        private static int TimeToSecondTime(TimeValue time)
        {
            long hours = time.Zr();
            long minutes = time.ZN();
            long seconds = time.Zd();
            return (int)(hours * 3600L + minutes * 60L + seconds + 1L);
        }

        /// <summary>
        /// Keeps only the time of day from the milliseconds since Epoch and adds 1. Before Epoch
        /// the remainders are negative, so the sum is wrapped into range: one second before Epoch
        /// gives seconds -1 and a sum of 0, which becomes 86400.
        /// </summary>
        private static int DateTimeToSecondTime(DateTimeValue value)
        {
            long milliseconds = (value.vo().Ticks - ValueCodec.Epoch.Ticks) / 10000L;
            long hours = milliseconds / 3600000L % 24L;
            long minutes = milliseconds / 60000L % 60L;
            long seconds = milliseconds / 1000L % 60L;
            int result = (int)(hours * 3600L + minutes * 60L + seconds + 1L);
            if (result < 1)
            {
                result = (int)(result + 86400L);
            }
            else if (result > 86401L)
            {
                result = (int)(result - 86400L);
            }
            return result;
        }

        /// <summary>
        /// Subtracts 1 and the fixed offset, then divides by 10000 to get milliseconds from Epoch,
        /// so sub-millisecond ticks are lost. 621357696000000001 maps to Epoch, and results below
        /// the floor constant are clamped to it before AddMilliseconds.
        /// </summary>
        private static DateTimeValue FromLongDate(long value)
        {
            long milliseconds = (value - 1L - 621357696000000000L) / 10000L;
            if (milliseconds < -62135596800000L)
            {
                milliseconds = -62135596800000L;
            }
            return new DateTimeValue(ValueCodec.Epoch.AddMilliseconds(milliseconds));
        }

        /// <summary>
        /// Inverse of FromLongDate in ticks: Epoch itself gives 621357696000000001.
        /// </summary>
        private static long ToLongDate(DateTimeValue value)
        {
            return value.vo().Ticks - ValueCodec.Epoch.Ticks + 1L + 621357696000000000L;
        }

        /// <summary>
        /// value - 1 - 62135769600 is the number of seconds from Epoch, so 62135769601 maps to
        /// Epoch; no clamp is applied here.
        /// </summary>
        private static DateTimeValue FromSecondDate(long value)
        {
            long milliseconds = (value - 1L - 62135769600L) * 1000L;
            return new DateTimeValue(ValueCodec.Epoch.AddMilliseconds(milliseconds));
        }

        /// <summary>
        /// 62135769600000 / 1000 equals SecondDateOffset, so this inverts FromSecondDate at
        /// whole-second precision.
        /// </summary>
        private static long ToSecondDate(DateTimeValue value)
        {
            return (value.vo().Ticks - ValueCodec.Epoch.Ticks) / 10000000L + 1L + 62135769600000L / 1000L;
        }

        /// <summary>
        /// value - 1 - 719164 is the number of whole days from Epoch, so 719165 maps to Epoch;
        /// earlier results are clamped as in FromLongDate.
        /// </summary>
        private static DateTimeValue FromDayDate(int value)
        {
            long milliseconds = (value - 1 - 719164) * 86400000L;
            if (milliseconds < -62135596800000L)
            {
                milliseconds = -62135596800000L;
            }
            return new DateTimeValue(ValueCodec.Epoch.AddMilliseconds(milliseconds));
        }

        /// <summary>
        /// Whole days since Epoch, truncated toward zero by the integer division, plus 719165;
        /// Epoch itself gives 719165.
        /// </summary>
        private static int ToDayDate(DateTimeValue value)
        {
            return (int)((value.vo().Ticks - ValueCodec.Epoch.Ticks) / 864000000000L + 1L + 719164L);
        }

        /// <summary>
        /// offset points at the value's leading byte. Fixed integer types are null when that byte
        /// is 0, and most other types compare the following bytes with a per-type marker. The
        /// date-count types 61 to 64 also treat 0 as null when zeroIsNull is set. Type 0 is always
        /// null, and unlisted codes throw.
        /// </summary>
        private static bool IsNull(int typeCode, byte[] bytes, int offset, bool zeroIsNull)
        {
            bool result;
            switch (typeCode)
            {
                case 0:
                    result = true;
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                    result = (bytes[offset] == 0);
                    break;
                case 5:
                    // A decimal is null when its low long is 0 and its high long equals
                    // NullDecimalHigh.
                    result = (BinaryReaderBase.GetInt64LE(bytes, offset + 1) == 0L && BinaryReaderBase.GetInt64LE(bytes, offset + 9) == 8070450532247928832L);
                    break;
                case 6:
                    // Types 6 and 7 are null when every bit of the value is set, which reads as
                    // -1.
                    result = (BinaryReaderBase.GetInt32LE(bytes, offset + 1) == -1);
                    break;
                case 7:
                    result = (BinaryReaderBase.GetInt64LE(bytes, offset + 1) == -1L);
                    break;
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 29:
                case 30:
                case 33:
                case 52:
                case 55:
                case 74:
                case 75:
                    // Variable-length and binary types are null when the leading byte is 255, the
                    // same marker ReadDefinition uses.
                    result = (BinaryReaderBase.GetByteAt(bytes, offset) == 255);
                    break;
                case 14:
                    // Dates are null when the 16-bit field after the leading byte is 32768, times
                    // when the byte after it is 128, and timestamps when the 8 bytes after it
                    // equal NullTimestamp.
                    result = (BinaryReaderBase.GetUInt16LE(bytes, offset + 1) == 32768);
                    break;
                case 15:
                    result = (BinaryReaderBase.GetByteAt(bytes, offset + 1) == 128);
                    break;
                case 16:
                    result = (BinaryReaderBase.GetInt64LE(bytes, offset + 1) == 16777217L);
                    break;
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                    throw ErrorMessages.CreateException("", "The data type '{0}' is not supported.", new object[]
                    {
                        typeCode
                    });
                case 25:
                case 26:
                case 27:
                case 31:
                case 32:
                case 51:
                case 53:
                    // Offset -1 means there is no leading byte, so the value counts as not null;
                    // otherwise a leading byte of 1 marks null.
                    if (offset == -1)
                    {
                        result = false;
                    }
                    else
                    {
                        result = (bytes[offset] == 1);
                    }
                    break;
                case 28:
                    // For type 28 the byte after the leading byte is compared with 1.
                    result = (bytes[offset + 1] == 1);
                    break;
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                case 39:
                case 40:
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                case 47:
                case 48:
                case 50:
                case 54:
                case 56:
                case 65:
                case 66:
                case 71:
                case 72:
                case 73:
                case 76:
                case 77:
                case 78:
                case 79:
                case 80:
                    {
                        string empty = string.Empty;
                        throw ErrorMessages.CreateException(empty, "The data type '{0}' is not supported.", new object[]
                        {
                            typeCode
                        });
                    }
                case 61:
                    {
                        long longValue = BinaryReaderBase.GetInt64LE(bytes, offset + 1);
                        // NullLongDate and NullSecondDate are also the starting values in
                        // WriteValue for types 61 and 62, so a value written from them reads back
                        // as null.
                        result = (longValue == ValueCodec.NullLongDate || (zeroIsNull && longValue == 0L));
                        break;
                    }
                case 62:
                    {
                        long longValue = BinaryReaderBase.GetInt64LE(bytes, offset + 1);
                        result = (longValue == ValueCodec.NullSecondDate || (zeroIsNull && longValue == 0L));
                        break;
                    }
                case 63:
                    {
                        int intValue = BinaryReaderBase.GetInt32LE(bytes, offset + 1);
                        // 3652062 and, for type 64, 86402 are the defaults WriteValue uses for
                        // these types.
                        result = (intValue == 3652062 || (zeroIsNull && intValue == 0));
                        break;
                    }
                case 64:
                    {
                        int intValue = BinaryReaderBase.GetInt32LE(bytes, offset + 1);
                        result = (intValue == 86402 || (zeroIsNull && intValue == 0));
                        break;
                    }
                default:
                    throw ErrorMessages.CreateException("", "The data type '{0}' is not supported.", new object[]
                    {
                        typeCode
                    });
            }
            return result;
        }

        public static readonly Encoding AsciiEncoding = Encoding.ASCII;

        public static readonly Encoding UnicodeEncoding = Encoding.Unicode;

        public static readonly Encoding Utf8Encoding = Encoding.UTF8;

        private static char[] HexDigits = new char[]
        {
            '0',
            '1',
            '2',
            '3',
            '4',
            '5',
            '6',
            '7',
            '8',
            '9',
            'A',
            'B',
            'C',
            'D',
            'E',
            'F'
        };

        /// <summary>
        /// This is the base for every date conversion here. Its kind is Local, and the conversions
        /// use tick arithmetic and AddMilliseconds with no time-zone adjustment.
        /// </summary>
        private static DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

        private static long LongDateOffset = 621357696000000000L;

        private static long SecondDateOffsetMillis = 62135769600000L;

        private static long SecondDateOffset = 62135769600L;

        /// <summary>
        /// This is the type-61 count that IsNull treats as null.
        /// </summary>
        private static long NullLongDate = 3155380704000000001L;

        /// <summary>
        /// This is the type-62 count that IsNull treats as null.
        /// </summary>
        private static long NullSecondDate = 315538070401L;

        /// <summary>
        /// This is the high long that IsNull checks for a null type 5.
        /// </summary>
        private static long NullDecimalHigh = 8070450532247928832L;

        /// <summary>
        /// This is the 8-byte value that IsNull checks for a null type 16.
        /// </summary>
        private static long NullTimestamp = 16777217L;

        /// <summary>
        /// Splits a decimal into the two longs that WriteValue writes for type 5.
        /// </summary>
        internal static class DecimalBits
        {
            /// <summary>
            /// decimal.GetBits puts the 96-bit mantissa in bits[0..2]; bits[3] holds the scale in
            /// bits 16 to 23 and the sign in its top bit. The low long takes the first 64 mantissa
            /// bits. The high long takes the top 32, plus 6176 minus the scale shifted to bit 49
            /// and the sign at bit 63. For example, 1.5m has mantissa 15 and scale 1, giving low 15
            /// and high 6175 &lt;&lt; 49.
            /// </summary>
            public static long[] ToBitParts(decimal value)
            {
                long high = 0L;
                long low = 0L;
                int[] bits = decimal.GetBits(value);
                // The uint casts stop sign extension from filling the upper bits when the words
                // are widened to long.
                low = (uint)bits[0];
                low |= ((long)(uint)bits[1] << 32);
                high = (uint)bits[2];
                long exponent = -(long)(bits[3] >> 16 & 255) + 6176L;
                high |= exponent << 49;
                if (bits[3] < 0)
                {
                    high |= ValueCodec.DecimalBits.SignBit;
                }
                return new long[]
                {
                    low,
                    high
                };
            }

            private static long SignBit = -9223372036854775808L;
        }
    }
}
