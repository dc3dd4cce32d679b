/*
 * Holds an integer Id with a byte payload, built from a PacketBuffer, from given values or empty,
 * and turned back into bytes as Id, payload length, then payload.
 */
namespace SapHana.Metadata
{
    internal sealed class IdentifiedPayload
    {
        public int Id;
        public byte[] Payload = BufferDefaults.K;

        /// <summary>
        /// Reads the Id first, then a length, which is passed to pi to obtain the payload.
        /// </summary>
        internal IdentifiedPayload(PacketBuffer buffer)
        {
            Id = buffer.uT();
            var value = buffer.uT();
            Payload = buffer.pi(value);
        }

        public IdentifiedPayload()
        {
            Id = 0;
        }

        public byte[] ToBytes()
        {
            var output = new PacketBuffer();
            output.SB(Id);

            // A null Payload, possible through the two-argument constructor, is written as length
            // 0 with no bytes after it.
            var bytes = Payload == null ? 0 : Payload.Length;
            output.SB(bytes);
            if (bytes > 0) output.H(Payload);

            return output.i();
        }

        public IdentifiedPayload(int auth_id, byte[] data)
        {
            Id = auth_id;
            Payload = data;
        }
    }
}
