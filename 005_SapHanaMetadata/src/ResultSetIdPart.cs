namespace SapHana.Metadata
{
    /// <summary>
    /// The id the server gives a prepared statement (part kind 10, eight bytes). A reply carries it;
    /// GetSize returns it. A request to execute or drop the statement sends it back.
    /// </summary>
    internal sealed class ResultSetIdPart : Part
    {
        private byte[] statementId;

        public ResultSetIdPart(BinaryReaderBase reader) : base(10, reader)
        {
        }

        public ResultSetIdPart(PacketWriter writer, byte[] statementId) : base(10, writer)
        {
            this.statementId = statementId;
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            statementId = buffer;
        }

        public override void WriteBody()
        {
            writer.ar(statementId);
            argumentCount = 1;
        }

        public new byte[] GetSize()
        {
            return statementId;
        }
    }
}
