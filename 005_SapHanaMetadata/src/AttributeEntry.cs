/*
 * Keeps one attribute header with the signature packets attached to it. SetAttributeHeader loads
 * another header's W()/X() contents into the existing instance instead of swapping the reference.
 * AddSignature appends, CollectPackets emits signatures in insertion order, and Clone rebuilds
 * each signature as a new KeyPacket, so the copy's list holds no references from the source's
 * list.
 */
namespace SapHana.Metadata {
    internal sealed class AttributeEntry : BaseErrorInfo, System.ICloneable {
        private AttributeHeader header = new AttributeHeader();
        private ObjectList signatures = new ObjectList();
        public AttributeEntry() {
            header.L();
        }
        internal void SetAttributeHeader(AttributeHeader value) {
            header.W(value.W(), value.X());
        }
        public AttributeHeader GetAttributeHeader() {
            return header;
        }
        public void AddSignature(KeyPacket signature) {
            signatures.Add(signature);
        }
        public void CollectPackets(ObjectList packets) {
            for (int i = 0; i < signatures.Count; i++) {
                PgpObjectBase signature = (PgpObjectBase)signatures[i];
                packets.Add(signature);
            }
        }
        public override object Clone() {
            AttributeEntry copy = new AttributeEntry();
            copy.SetAttributeHeader(header);
            for (int i = 0; i < signatures.Count; i++) {
                KeyPacket signature = new KeyPacket();
                KeyPacket original = (KeyPacket)signatures[i];
                signature.W(original.W(), ((PgpObjectBase)original).X());
                copy.signatures.Add(signature);
            }
            return copy;
        }
    }
}
