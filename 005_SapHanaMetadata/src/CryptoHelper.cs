/*
 * Wraps SymmetricCipher for password-keyed encryption and decryption, and MessageDigest for
 * hashing, and rethrows failures as new exceptions. Both cipher methods reject passwords longer
 * than 16 characters and pad shorter ones with spaces to exactly 16.
 */
namespace SapHana.Metadata {
	internal class CryptoHelper {
		public static string Encrypt(string password, byte[] data) {
			if (password.Length > 16) {
				throw new System.Exception("The password of encrypt should be less than 16 bit.");
			}
			if (password.Length < 16) {
				password = PadRight(password, ' ', 16);
			}
			try {
				SymmetricCipher cipher = new SymmetricCipher();
				// Encrypt turns the padded password into key bytes with StringUtil.Hr using utf-8.
				// Decrypt instead passes the padded string straight to cipher.e.
				byte[] keyBytes = StringUtil.Hr(password, "utf-8");
				cipher.y(keyBytes, 0, keyBytes.Length);
				cipher.v(1);
				cipher.H(0);
				cipher.X(data);
				cipher.X();
				// StringUtil.ajU converts the bytes from cipher.i() into the returned string.
				// Decrypt turns its input string back into bytes with StringUtil.ajV.
				return StringUtil.ajU(cipher.i());
			}
			catch (System.Exception ex) {
				throw new System.Exception("Unable to decrypt value: " + ex.Message);
			}
		}
		public static byte[] Decrypt(string password, string data) {
			if (password.Length > 16) {
				throw new System.Exception("The password of decrypt should be less than 16 bit.");
			}
			if (password.Length < 16) {
				password = PadRight(password, ' ', 16);
			}
			try {
				SymmetricCipher cipher = new SymmetricCipher();
				cipher.v(1);
				cipher.H(0);
				cipher.e(password);
				cipher.X(StringUtil.ajV(data));
				cipher.m();
				return cipher.i();
			}
			catch (System.Exception ex) {
				throw new System.Exception("Unable to decrypt value: " + ex.Message);
			}
		}
		/// <summary>
		/// Appends padding until length is reached. A value already that long or longer comes back
		/// unchanged, and "abc" with length 16 gains 13 spaces.
		/// </summary>
		public static string PadRight(string value, char padding, int length) {
			string result = value;
			for (int i = value.Length; i < length; i++) {
				result += padding.ToString();
			}
			return result;
		}
		private static RandomSaltSource saltSource = new RandomSaltSource();
		public static byte[] ComputeHash(string algorithm, byte[] data) {
			try {
				MessageDigest digest = new MessageDigest();
				// When StringUtil.SD accepts one of the hyphenated SHA names, the form without the
				// hyphen is used. Any other name goes to digest.u as given, and any exception is
				// wrapped in CryptoException.
				if (StringUtil.SD(algorithm, "SHA-1")) {
					algorithm = "SHA1";
				}
				else if (StringUtil.SD(algorithm, "SHA-256")) {
					algorithm = "SHA256";
				}
				else if (StringUtil.SD(algorithm, "SHA-384")) {
					algorithm = "SHA384";
				}
				else if (StringUtil.SD(algorithm, "SHA-512")) {
					algorithm = "SHA512";
				}
				digest.W(false);
				digest.u(algorithm);
				digest.m(data);
				digest.e();
				return digest.v();
			}
			catch (System.Exception ex) {
				throw new CryptoException(ex);
			}
		}	
	}
}
