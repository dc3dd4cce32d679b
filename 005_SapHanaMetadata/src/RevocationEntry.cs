/*
 * Holds a revocation signature, a verifier for the key it concerns, and a verification state.
 * SetRevocation loads both and resets state to 1. VerifyRevocationSignature then moves state to 4,
 * 2 or 0, and states 2 and 4 make later calls return at once. The hex and issuer accessors render
 * the signature through reusable buffers that are cleared on each call.
 */
namespace SapHana.Metadata {
    internal sealed class RevocationEntry : BaseErrorInfo, System.ICloneable {
        private int state;
        private SignatureVerifier keyVerifier = new SignatureVerifier();
        private KeyPacket signature = new KeyPacket();
        private TextBuffer signatureHexText = new TextBuffer();
        private TextBuffer issuerKeyIdText = new TextBuffer();
        public RevocationEntry() {
            state = 1;
            signature.L();
            keyVerifier.L();
        }
        internal void SetRevocation(SignatureVerifier verifier, KeyPacket revocation) {
            // A null verifier leaves the current keyVerifier contents in place, while the
            // signature is still replaced.
            if (verifier != null) {
                keyVerifier.W(verifier.W(), verifier.X());
            }
            signature.W(revocation.W(), ((PgpObjectBase)revocation).X());
            // Resetting to 1 forces a fresh check. Clone follows this call with SetState so the
            // copy keeps the source's state.
            state = 1;
        }
        public bool IsKeyRevocation() {
            return signature.O() == 32;
        }
        public KeyPacket GetRevocationSignature() {
            return signature;
        }
        public string GetSignatureHex() {
            this.signatureHexText.B();
            TextBuffer buffer = new TextBuffer();
            buffer.P(signature.hW());
            PgpUtilities.KU(buffer.q(), buffer.u(), this.signatureHexText);
            return this.signatureHexText.i();
        }
        public void SetState(int value) {
            state = value;
        }
        public void WriteIssuerKeyId(TextBuffer target) {
            target.L(signature.z(), 8);
        }
        public string GetIssuerKeyIdHex() {
            issuerKeyIdText.B();
            PgpUtilities.KU(signature.z(), 8, issuerKeyIdText);
            return issuerKeyIdText.i();
        }
        public int GetSignatureAlgorithm() {
            return signature.hO();
        }
        public void WriteSignatureBytes(TextBuffer target) {
            target.H(signature.hX());
        }
        public void VerifyRevocationData(string text, TextBuffer data) {
            keyVerifier.m(text, data);
        }
        /// <summary>
        /// The comparison is strict: a signature whose hp() equals time does not count as created
        /// after it.
        /// </summary>
        public bool IsCreatedAfter(long time) {
            return signature.hp() > time;
        }
        public void VerifyRevocationSignature(SignatureVerifier verifier) {
            if (state != 2 && state != 4) {
                // If PacketUtilities.C holds for the signature, no check is made and state becomes
                // 4, which later calls treat as final.
                if (PacketUtilities.C(signature)) {
                    state = 4;
                    return;
                }
                TextBuffer issuer = new TextBuffer();
                verifier.v(issuer);
                // Only a signature whose 8-byte issuer ID matches the given key's v() bytes is
                // checked. A failed check throws and leaves state unchanged.
                if (issuer.J(signature.z(), 8)) {
                    if (!signature.W(verifier, keyVerifier)) {
                        throw new ArchiveException(119, "Revocation signature is not valid.");
                    }
                    state = 2;
                    return;
                }
                // A mismatch sets 0, which is neither 2 nor 4, so a later call with another
                // verifier tries again.
                state = 0;
            }
        }
        public override object Clone() {
            RevocationEntry copy = new RevocationEntry();
            copy.SetRevocation(keyVerifier, signature);
            copy.SetState(state);
            return copy;
        }
    }
}
