namespace SapHana.Metadata
{
    /// <summary>
    /// Little-endian field writers of the wire protocol, onto a packet writer or into a byte array
    /// at an offset: WriteTinyInt and WriteSingleByte one byte, WriteRawInt and WriteShortLE two,
    /// WriteInt8, WriteIntValue, WriteIntLE and WriteIntAt four, WriteLong eight. WriteIntLength
    /// writes a length indicator (one byte up to 245, 246 and two bytes up to 32767, else 247 and
    /// four bytes). WriteShortBE writes two bytes, most significant first.
    /// </summary>
    internal static class ByteWriter
    {
        public static void WriteTinyInt(IPacketWriter writer, int value)
        {
            writer.ac(value);
        }

        public static void WriteRawInt(IPacketWriter writer, int value)
        {
            writer.aQ(value);
        }

        public static void WriteInt8(IPacketWriter writer, int value)
        {
            writer.aT(value);
        }

        public static void WriteIntValue(IPacketWriter writer, int value)
        {
            writer.aT(value);
        }

        public static void WriteLong(IPacketWriter writer, long value)
        {
            writer.ap(value);
        }

        public static void WriteIntLength(IPacketWriter writer, int length)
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

        public static void WriteSingleByte(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)value;
        }

        public static void WriteShortLE(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
        }

        public static void WriteShortBE(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        public static void WriteIntLE(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
        }

        public static void WriteIntAt(byte[] buffer, int offset, int value)
        {
            WriteIntLE(buffer, offset, value);
        }
    }
}
