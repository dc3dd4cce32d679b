namespace SapHana.Metadata
{
    /// <summary>
    /// A request for a piece of a large object (part kind 17): the 8-byte locator id, the 64-bit
    /// offset, the 32-bit length and 4 filler bytes.
    /// </summary>
    internal sealed class LobWritePart : Part
    {
        private readonly byte[] locatorId;
        private readonly long offset;
        private readonly int length;

        public LobWritePart(PacketWriter writer, byte[] locatorId, long offset, int length) : base(17, writer)
        {
            this.locatorId = locatorId;
            this.offset = offset;
            this.length = length;
        }

        public override void WriteBody()
        {
            writer.ar(locatorId);
            writer.ap(offset);
            writer.aT(length);
            writer.aT(0);
            argumentCount = 1;
        }
    }
}
