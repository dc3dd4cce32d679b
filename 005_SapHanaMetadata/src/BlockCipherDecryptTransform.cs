using System.Security.Cryptography;

namespace SapHana.Metadata {
	/// <summary>
	/// Decrypting side of BlockCipherTransform: the subclass's wp works on bhk (deciphering in ECB and CBC, giving
	/// the key stream in CFB and OFB).
	/// </summary>
	internal abstract class BlockCipherDecryptTransform : BlockCipherTransform {
		protected BlockCipherDecryptTransform(byte[] iv, int blockBytes, int outputBytes, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, blockBytes, outputBytes, mode, padding, feedbackSize, true) {
		}

		protected abstract void wp();

		protected sealed override void wT() { wp(); }
	}
}
