/*
 * Reads and writes the small typed values attached to options, with a numeric type code choosing
 * how many bytes are read or written. ReadOptionValue consumes exactly one value from the reader
 * and returns it boxed. WriteOptionValue does the reverse and returns the byte count it credited,
 * which a caller can add to a running length. Both throw on a type code outside the six they
 * handle, so the two switches must be extended together.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal sealed class OptionValueCodec
    {
        public static object ReadOptionValue(int typeCode, IPacketReader reader)
        {
            object result = null;
            switch (typeCode)
            {
                case 3:
                    result = reader.ReadInt32LE();
                    break;
                case 4:
                    result = reader.ReadInt64LE();
                    break;
                case 7:
                    result = reader.ReadDoubleLE();
                    break;
                case 28:
                    {
                        // Any non-zero byte reads as true, so 1 and 255 both give true.
                        bool flag = reader.ReadByte() > 0;
                        if (flag)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                        break;
                    }
                case 29:
                    {
                        // The length prefix is an unsigned 16-bit read, so a string value holds at
                        // most 65535 UTF-8 bytes, and DecodeUtf8 turns exactly that many bytes
                        // into text.
                        int length = reader.ReadUInt16LE();
                        result = ValueCodec.DecodeUtf8(reader.ReadByteArray(length), 0, length);
                        break;
                    }
                case 33:
                    {
                        int length = reader.ReadUInt16LE();
                        result = reader.ReadByteArray(length);
                        break;
                    }
                default:
                    {
                        // The position in the message needs the reader to be a ReplyStream; any
                        // other IPacketReader makes this cast throw InvalidCastException before
                        // the intended message is built.
                        int position = ((ReplyStream)reader).GetPosition();
                        string message = "Unknown option value type " + typeCode + " at " + position;
                        throw new Exception(message);
                    }
            }
            return result;
        }

        public static int WriteOptionValue(IPacketWriter writer, int typeCode, object value)
        {
            int count = 0;
            // A null value writes nothing and returns 0, whatever the type code.
            bool flag = value == null;
            int result;
            if (flag)
            {
                result = count;
            }
            else
            {
                switch (typeCode)
                {
                    case 3:
                        writer.aT((int)value);
                        // The fixed counts 4, 8, 8 and 1 are the widths that the matching
                        // ReadOptionValue cases consume.
                        count = 4;
                        break;
                    case 4:
                        writer.ap((long)value);
                        count = 8;
                        break;
                    case 7:
                        writer.aU((double)value);
                        count = 8;
                        break;
                    case 28:
                        {
                            bool flag2 = (bool)value;
                            if (flag2)
                            {
                                writer.ac(1);
                            }
                            else
                            {
                                writer.ac(0);
                            }
                            count = 1;
                            break;
                        }
                    case 29:
                        // WriteLengthPrefixedString returns its own total, which already includes
                        // the 2-byte prefix, so count is replaced rather than added to.
                        count = ValueCodec.WriteLengthPrefixedString(writer, (string)value);
                        break;
                    case 33:
                        {
                            byte[] array = (byte[])value;
                            writer.aQ(array.Length);
                            // 2 is credited for the length passed to aQ, then the array's own
                            // length, so a 10-byte array returns 12; this mirrors the UInt16
                            // length that ReadOptionValue reads for type 33.
                            count += 2;
                            writer.ar(array);
                            count += array.Length;
                            break;
                        }
                    default:
                        // Unlike a null value, an unsupported type code with a non-null value
                        // throws.
                        throw new Exception("It doesn't support to write option value type " + typeCode);
                }
                result = count;
            }
            return result;
        }
    }
}
