using System.Security.Cryptography;

namespace SapHana.Metadata {
	/// <summary>Base of the project's own block ciphers: TT and TQ store a generated key and IV.</summary>
	internal abstract class BlockCipherAlgorithm : SymmetricAlgorithm {
		protected void TT(byte[] key) { KeyValue = key; }

		protected void TQ(byte[] iv) { IVValue = iv; }
	}
}
