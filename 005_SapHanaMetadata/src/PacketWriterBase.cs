/*
 * Abstract writer contract that adds eleven abstract members. They cover writing names, comments,
 * labels, user ID and key details, and single or listed packets, plus a header lookup and a
 * feature check. The class has no state of its own; the constructor only passes the context object
 * through RecordWriterBase to ConnectionContext.
 */
namespace SapHana.Metadata {
    internal abstract class PacketWriterBase : RecordWriterBase {
        public abstract void WriteName(string name);
        public abstract void WriteUserIdDetails(string userId, string name, string email, int algorithm, string keyId, int keyBits, string created, string expires, string fingerprint, bool primary);
        public abstract PacketHeader LookupPacketHeader(string name);
        public abstract void WriteKeyDetails(string keyId, string fingerprint, string algorithm, string created, string expires, string usage, string userId, int keyBits, int flags);
        public abstract void WriteComment(string comment);
        public abstract void WriteSectionName(string name);
        public abstract void WriteLabel(string label);
        public abstract void WritePackets(ObjectList packets);
        public abstract void WritePacket(PgpObjectBase packet);
        public abstract void WriteTagged(PacketHeader header, bool tagged, bool last);
        public abstract bool IsSupported(int feature);
        public PacketWriterBase(object context) : base(context) {
        }
    }
}
