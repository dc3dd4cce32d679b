/*
 * Abstract base that adds one member, WriteUserIdPacket, and passes its context object to
 * ConnectionContext.
 */
namespace SapHana.Metadata {
    internal abstract class RecordWriterBase : ConnectionContext {
        public abstract void WriteUserIdPacket(string userId, string keyId, string[] values);
        public RecordWriterBase(object context) : base(context) {
        }
    }
}
