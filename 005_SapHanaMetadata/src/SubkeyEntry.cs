/*
 * Holds one subkey: a verifier for its key material, its binding signature, further certification
 * signatures, and a verification state. The verifier stays null until SetKeyVerifier,
 * CopyFromWithId or CopyTo assigns it. The fingerprint, key ID, bit count, creation time, expiry
 * and verification methods all use it. VerifySubkeyBinding moves state from 1 to 4 or 2. The copy
 * methods carry the state along with fresh KeyPacket copies of every signature.
 */
namespace SapHana.Metadata {
    internal sealed class SubkeyEntry : BaseErrorInfo, System.ICloneable {
        private SignatureVerifier keyVerifier;
        private int state;
        private KeyPacket bindingSignature = new KeyPacket();
        private ObjectList certifications = new ObjectList();
        private TextBuffer fingerprintText = new TextBuffer();
        private TextBuffer keyIdText = new TextBuffer();
        public SubkeyEntry() {
            state = 1;
            bindingSignature.L();
            keyVerifier = null;
        }
        public void SetKeyVerifier(SignatureVerifier verifier) {
            // A P() of 7 selects KeyTypeVerifier and any other value selects DefaultVerifier. UM
            // then loads the argument's contents into the new instance.
            if (verifier.P() == 7) {
                keyVerifier = new KeyTypeVerifier();
            } else {
                keyVerifier = new DefaultVerifier();
            }
            keyVerifier.UM(verifier);
        }
        public SignatureVerifier GetKeyVerifier() {
            return keyVerifier;
        }
        public void SetPrimaryKey(KeyPacket signature) {
            bindingSignature.W(signature.W(), ((PgpObjectBase)signature).X());
        }
        public bool HasValidKey() {
            return bindingSignature.hV();
        }
        public int GetKeyAlgorithmId() {
            return bindingSignature.ha();
        }
        public void AddCertification(KeyPacket signature) {
            certifications.Add(signature);
        }
        public void CollectPackets(ObjectList packets) {
            // The binding signature goes first, unless PacketUtilities.C holds for it, followed by
            // the certifications in insertion order.
            if (!PacketUtilities.C(bindingSignature)) {
                packets.Add(bindingSignature);
            }
            for (int i = 0; i < certifications.Count; i++) {
                PgpObjectBase certification = (PgpObjectBase)certifications[i];
                packets.Add(certification);
            }
        }
        public string GetFingerprint() {
            // The text buffer is cleared on every call so repeated calls do not append. The bytes
            // come from keyVerifier.v, the same method VerifySubkeyBinding calls on the given
            // verifier to get the issuer; GetKeyId renders keyVerifier.e instead.
            fingerprintText.B();
            TextBuffer buffer = new TextBuffer();
            keyVerifier.v(buffer);
            PgpUtilities.KU(buffer.q(), buffer.u(), fingerprintText);
            return fingerprintText.i();
        }
        public void VerifySignature(string text, TextBuffer signature) {
            keyVerifier.m(text, signature);
        }
        public string GetKeyId() {
            keyIdText.B();
            TextBuffer buffer = new TextBuffer();
            keyVerifier.e(buffer);
            PgpUtilities.KU(buffer.q(), buffer.u(), keyIdText);
            return keyIdText.i();
        }
        public int GetKeyBits() {
            return keyVerifier.O();
        }
        public long GetCreationTime() {
            return keyVerifier.y();
        }
        public uint GetExpirationSeconds() {
            return bindingSignature.hh();
        }
        public void VerifySubkeyBinding(SignatureVerifier verifier) {
            if (state != 2 && state != 4) {
                // If PacketUtilities.C holds for the binding signature, no check is made and state
                // 4 becomes final.
                if (PacketUtilities.C(bindingSignature)) {
                    state = 4;
                    return;
                }
                TextBuffer issuer = new TextBuffer();
                verifier.v(issuer);
                // The binding signature must verify with the given key. Other signatures are
                // checked only when their 8-byte issuer ID matches the given key; others are
                // skipped and do not block state 2.
                if (!bindingSignature.W(verifier, keyVerifier)) {
                    throw new ArchiveException(119, "Subkey signature is not valid.");
                }
                for (int i = 0; i < certifications.Count; i++) {
                    KeyPacket certification = (KeyPacket)certifications[i];
                    if (issuer.J(certification.z(), 8) && !certification.W(verifier, keyVerifier)) {
                        throw new ArchiveException(119, "Subkey signature is not valid.");
                    }
                }
                state = 2;
            }
        }
        public bool HasRevocationSignature() {
            // Only the certification list is searched, not the binding signature; any entry whose
            // O() is 40 counts.
            for (int i = 0; i < certifications.Count; i++) {
                if (((KeyPacket)certifications[i]).O() == 40) {
                    return true;
                }
            }
            return false;
        }
        public bool IsExpired() {
            // expiration is multiplied by 1000 before being added to the creation time and
            // compared with PgpUtilities.Rf(). An expiration of 0 never expires. For example,
            // created 1,000,000 and expiration 3,600 give a limit of 4,000,000 + 600,000 =
            // 4,600,000, and IsExpired is true only once Rf() is greater.
            long created = GetCreationTime();
            long expiration = GetExpirationSeconds();
            return expiration > 0L && PgpUtilities.Rf() > created + expiration * 1000L;
        }
        /// <summary>
        /// Always builds a KeyTypeVerifier, whatever the source's type, and then stamps it with id
        /// through q. A null source verifier leaves this entry's verifier as it was. Certifications
        /// are appended to any already held rather than replacing them.
        /// </summary>
        public void CopyFromWithId(SubkeyEntry source, string id) {
            state = source.state;
            if (source.keyVerifier != null) {
                keyVerifier = new KeyTypeVerifier();
                KeyTypeVerifier verifier = (KeyTypeVerifier)(object)keyVerifier;
                verifier.W(source.keyVerifier);
                verifier.q(id);
            }
            SetPrimaryKey(source.bindingSignature);
            for (int i = 0; i < source.certifications.Count; i++) {
                KeyPacket certification = new KeyPacket();
                KeyPacket original = (KeyPacket)source.certifications[i];
                certification.W(original.W(), ((PgpObjectBase)original).X());
                certifications.Add(certification);
            }
        }
        public override object Clone() {
            SubkeyEntry copy = new SubkeyEntry();
            // Passing false keeps a KeyTypeVerifier as the same type in the copy.
            CopyTo(copy, false);
            return copy;
        }
        /// <summary>
        /// asDefault matters only when the source verifier's P() is 7. True converts it into a
        /// DefaultVerifier through W; false keeps a KeyTypeVerifier loaded through UM. Other
        /// verifiers always become DefaultVerifier. A null source verifier leaves the target's
        /// verifier untouched, and certifications are appended to the target's list.
        /// </summary>
        public void CopyTo(SubkeyEntry target, bool asDefault) {
            target.state = state;
            if (keyVerifier != null) {
                if (keyVerifier.P() == 7) {
                    if (asDefault) {
                        target.keyVerifier = new DefaultVerifier();
                        target.keyVerifier.W(keyVerifier);
                    } else {
                        target.keyVerifier = new KeyTypeVerifier();
                        target.keyVerifier.UM((KeyTypeVerifier)(object)keyVerifier);
                    }
                } else {
                    target.keyVerifier = new DefaultVerifier();
                    target.keyVerifier.UM(keyVerifier);
                }
            }
            target.SetPrimaryKey(bindingSignature);
            for (int i = 0; i < certifications.Count; i++) {
                KeyPacket certification = new KeyPacket();
                KeyPacket original = (KeyPacket)certifications[i];
                certification.W(original.W(), ((PgpObjectBase)original).X());
                target.certifications.Add(certification);
            }
        }
    }
}
