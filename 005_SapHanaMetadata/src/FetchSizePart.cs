namespace SapHana.Metadata
{
    /// <summary>How many rows a fetch asks for (part kind 45): one 32-bit count.</summary>
    internal sealed class FetchSizePart : Part
    {
        private readonly int fetchSize;

        public FetchSizePart(PacketWriter writer, int fetchSize) : base(45, writer)
        {
            this.fetchSize = fetchSize;
        }

        public override void WriteBody()
        {
            writer.aT(fetchSize);
            argumentCount = 1;
        }
    }
}
