/*
 * Shared static byte tables of algorithm codes and identifiers. Each field is a public,
 * non-readonly array, so changing an element affects every reader. Only CompressionAlgorithmIds is
 * read in the code shown.
 */
namespace SapHana.Metadata {
    internal sealed class OidTable {
        public OidTable() {
        }
        public static byte[] SymmetricCipherPreferences = new byte[]{2, 8, 9, 10, 11, 1, 3};
        public static byte[] HashPreferences = new byte[]{8, 9, 10, 2};
        public static byte[] PublicKeyAlgorithms = new byte[]{1, 16, 17, 19, 22};
        public static byte[] SignKeyAlgorithms = new byte[]{1, 17, 19};
        public static byte[] CipherAlgorithms = new byte[]{3, 2, 9, 8, 7, 4, 10, 1};
        public static byte[] AesCipherIds = new byte[]{9, 8, 7};
        public static byte[] ExtendedCipherIds = new byte[]{2, 9, 8, 7};
        /// <summary>
        /// UserIdEntry copies all 4 bytes, in this order, as its fallback compression preferences.
        /// The values 1, 2, 3 and 0 are the codes CompressedDataPacket switches on.
        /// </summary>
        public static byte[] CompressionAlgorithmIds = new byte[]{1, 2, 3, 0};
        public static byte[] Prime256CurveOid = new byte[]{42, 134, 72, 206, 61, 3, 1, 7};
        public static byte[] P384CurveOid = new byte[]{43, 129, 4, 0, 34};
        public static byte[] P521CurveOid = new byte[]{43, 129, 4, 0, 35};
        public static byte[] Secp256k1CurveOid = new byte[]{43, 129, 4, 0, 10};
        public static byte[] Ed25519Oid = new byte[]{43, 6, 1, 4, 1, 218, 71, 15, 1};
        public static byte[] X25519Oid = new byte[]{43, 6, 1, 4, 1, 151, 85, 1, 5, 1};
        public static byte[] BrainpoolP256Oid = new byte[]{43, 36, 3, 3, 2, 8, 1, 1, 7};
        public static byte[] BrainpoolP384Oid = new byte[]{43, 36, 3, 3, 2, 8, 1, 1, 11};
        public static byte[] BrainpoolP512Oid = new byte[]{43, 36, 3, 3, 2, 8, 1, 1, 13};
    }
}
