using System.Security.Cryptography;

namespace SapHana.Metadata {
	/// <summary>
	/// A buffered symmetric cipher over the framework's ciphers. v picks the algorithm (0 DES, 1
	/// AES, 2 triple DES), H the mode (0 ECB, 1 CBC, 2 CFB), y or e the key, X(data) the input;
	/// X() encrypts and m() decrypts the input into the output that i() returns. R reads a setting
	/// by name.
	/// </summary>
	internal sealed class SymmetricCipher {
		private int algorithm = 1;
		private int mode;
		private byte[] key;
		private byte[] input = new byte[0];
		private byte[] output = new byte[0];

		public void v(int value) { algorithm = value; }

		public void H(int value) { mode = value; }

		public void y(byte[] data, int offset, int count) {
			key = new byte[count];
			System.Array.Copy(data, offset, key, 0, count);
		}

		public void e(string password) {
			byte[] data = System.Text.Encoding.UTF8.GetBytes(password ?? "");
			y(data, 0, data.Length);
		}

		public void X(byte[] data) { input = data ?? new byte[0]; }

		public byte[] i() { return output; }

		public void X() { output = Run(true); }

		public void m() { output = Run(false); }

		private byte[] Run(bool encrypt) {
			using (SymmetricAlgorithm cipher = algorithm == 0 ? DES.Create() : algorithm == 2 ? TripleDES.Create() : Aes.Create()) {
				cipher.Mode = mode == 1 ? CipherMode.CBC : mode == 2 ? CipherMode.CFB : CipherMode.ECB;
				cipher.Padding = PaddingMode.PKCS7;
				cipher.Key = key;
				cipher.IV = new byte[cipher.BlockSize / 8];
				using (ICryptoTransform transform = encrypt ? cipher.CreateEncryptor() : cipher.CreateDecryptor()) {
					return transform.TransformFinalBlock(input, 0, input.Length);
				}
			}
		}

		public string R(string name) {
			switch ((name ?? "").ToLowerInvariant()) {
			case "algorithm": return algorithm.ToString();
			case "mode": return mode.ToString();
			default: return "";
			}
		}
	}
}
