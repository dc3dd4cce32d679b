/*
 * Holds a user ID packet, the signature chosen as its key signature, further certifications, and a
 * verification state. SetKey replaces keySignature unless the current one is newer; in that case
 * the incoming signature is added as a certification instead. The accessors fall back to fixed
 * defaults when PacketUtilities.C holds for keySignature. Each certification has a matching type
 * byte and name at the same index.
 */
namespace SapHana.Metadata {
    internal sealed class UserIdEntry : BaseErrorInfo, System.ICloneable {
        private int state;
        private UserIdPacket userId = new UserIdPacket();
        private KeyPacket keySignature = new KeyPacket();
        private ObjectList certifications = new ObjectList();
        private TextBuffer certificationTypes = new TextBuffer();
        private StringList certificationNames = new StringList();
        private TextBuffer extraData = new TextBuffer();
        public UserIdEntry() {
            this.state = 1;
            keySignature.L();
        }
        public void SetUserId(UserIdPacket packet) {
            userId.W(packet.W(), packet.X());
            this.state = 1;
        }
        public UserIdPacket GetUserId() {
            return userId;
        }
        public string GetUserIdText() {
            return userId.H();
        }
        public uint GetExpirationSeconds() {
            if (PacketUtilities.C(keySignature)) {
                return 0u;
            }
            return keySignature.hh();
        }
        public void WriteKeyData(TextBuffer target) {
            if (!PacketUtilities.C(keySignature)) {
                keySignature.t(target);
                return;
            }
            // When PacketUtilities.C holds for keySignature, the defaults come from PgpUtilities.W
            // here, PgpUtilities.L in WriteSignatureData, and OidTable.CompressionAlgorithmIds in
            // WriteCompressionPreferences.
            target.m(PgpUtilities.W());
        }
        public void WriteSignatureData(TextBuffer target) {
            if (!PacketUtilities.C(keySignature)) {
                keySignature.e(target);
                return;
            }
            target.m(PgpUtilities.L());
        }
        public void WriteCompressionPreferences(TextBuffer target) {
            if (!PacketUtilities.C(keySignature)) {
                keySignature.q(target);
                return;
            }
            target.L(OidTable.CompressionAlgorithmIds, 4);
        }
        public int GetKeyAlgorithmId() {
            if (PacketUtilities.C(keySignature)) {
                return 0;
            }
            return keySignature.ha();
        }
        public int GetKeyBits() {
            if (PacketUtilities.C(keySignature)) {
                return 0;
            }
            return keySignature.hl();
        }
        public bool HasValidKey() {
            return !PacketUtilities.C(keySignature) && keySignature.hV();
        }
        public void SetKey(KeyPacket signature, int newState) {
            // The current keySignature wins only if it is strictly newer. With a current hp() of
            // 200, an incoming 100 becomes a certification and state is unchanged. An incoming 300
            // or 200 replaces it and sets state. A replaced signature is overwritten, not kept as
            // a certification.
            if (!PacketUtilities.C(keySignature) && IsNewerThan(signature)) {
                AddCertification(signature, newState);
                return;
            }
            this.state = newState;
            keySignature.W(signature.W(), ((PgpObjectBase)signature).X());
        }
        /// <summary>
        /// The three lists grow together: the copied signature, the low byte of type, and an empty
        /// name, so index i refers to one certification in each.
        /// </summary>
        public void AddCertification(KeyPacket signature, int type) {
            KeyPacket certification = new KeyPacket();
            certification.W(signature.W(), ((PgpObjectBase)signature).X());
            this.certifications.Add(certification);
            certificationTypes.F((byte)(type & 255));
            certificationNames.X("");
        }
        public bool IsNewerThan(UserIdEntry other) {
            return IsNewerThan(other.keySignature);
        }
        /// <summary>
        /// When C holds for its own signature, this entry is never newer. When C holds only for the
        /// other, it always is. Otherwise the hp() values are compared strictly.
        /// </summary>
        public bool IsNewerThan(KeyPacket signature) {
            if (PacketUtilities.C(keySignature)) {
                return false;
            }
            if (PacketUtilities.C(signature)) {
                return true;
            }
            return keySignature.hp() > signature.hp();
        }
        public void CollectPackets(ObjectList packets) {
            if (!PacketUtilities.C(keySignature)) {
                packets.Add(keySignature);
            }
            for (int i = 0; i < this.certifications.Count; i++) {
                PgpObjectBase certification = (PgpObjectBase)this.certifications[i];
                packets.Add(certification);
            }
        }
        public void VerifyCertification(SignatureVerifier verifier) {
            if (this.state != 2 && this.state != 4) {
                if (PacketUtilities.C(keySignature)) {
                    this.state = 4;
                    return;
                }
                // The signature is checked with the given verifier against this entry's userId
                // packet. A failure throws and leaves state unchanged.
                if (!keySignature.W(verifier, userId)) {
                    throw new ArchiveException(119, "UserId signature is not valid.");
                }
                this.state = 2;
            }
        }
        public override object Clone() {
            UserIdEntry copy = new UserIdEntry();
            copy.SetUserId(userId);
            // SetUserId reset the copy's state to 1, so SetKey is the call that carries this
            // entry's state across.
            copy.SetKey(keySignature, this.state);
            for (int i = 0; i < this.certifications.Count; i++) {
                KeyPacket certification = new KeyPacket();
                KeyPacket source = (KeyPacket)this.certifications[i];
                certification.W(source.W(), ((PgpObjectBase)source).X());
                copy.certifications.Add(certification);
            }
            // Types, names and extraData are copied so the parallel lists stay aligned with the
            // copied certifications.
            copy.certificationTypes.K(certificationTypes.q(), certificationTypes.u());
            for (int n = 0; n < certificationNames.K(); n++) {
                copy.certificationNames.xl(certificationNames.W(n), certificationNames.B(n));
            }
            copy.extraData.K(extraData.q(), extraData.u());
            return copy;
        }
    }
}
