namespace SapHana.Metadata
{
    /// <summary>
    /// The 32-byte header of a reply: the 64-bit session id (L) at 0, the packet count at 8, the
    /// length and size of the rest at 12 and 16, and the 16-bit segment count (PartCount) at 20.
    /// </summary>
    internal sealed class ResponseHeader
    {
        public long L;

        public int PacketCount;

        public int Length;

        public int PartCount;

        public static ResponseHeader Parse(byte[] bytes, int offset, int count)
        {
            if (count < 32)
            {
                throw new System.IO.IOException(ErrorMessages.Format("Failed to parse the reply packet, {0}", "Not enough bytes."));
            }
            ResponseHeader header = new ResponseHeader();
            header.L = BinaryReaderBase.GetInt64LE(bytes, offset);
            header.PacketCount = BinaryReaderBase.GetInt32LE(bytes, offset + 8);
            header.Length = BinaryReaderBase.GetInt32LE(bytes, offset + 12);
            header.PartCount = (short)BinaryReaderBase.GetUInt16LE(bytes, offset + 20);
            return header;
        }
    }
}
