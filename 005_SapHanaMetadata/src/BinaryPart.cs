namespace SapHana.Metadata
{
    /// <summary>
    /// The id of an open result set (part kind 13, eight bytes). A reply carries it (GetData); a
    /// request to fetch more rows or to close the result set sends it back.
    /// </summary>
    internal sealed class BinaryPart : Part
    {
        private byte[] data;

        public BinaryPart(BinaryReaderBase reader) : base(13, reader)
        {
        }

        public BinaryPart(PacketWriter writer, byte[] data) : base(13, writer)
        {
            this.data = data;
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            data = buffer;
        }

        public override void WriteBody()
        {
            writer.ar(data);
            argumentCount = 1;
        }

        public byte[] GetData()
        {
            return data;
        }
    }
}
