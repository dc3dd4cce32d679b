// Stand-in in part: OpenPGP ciphers other than AES and triple DES (CAST5, Blowfish, IDEA, Twofish) are refused (ArchiveException 125).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP helpers of PgpProcessor and the packet classes: algorithm ids and names (km/kR
	/// symmetric, jR/kX hash, ks/kA compression, kF public key), the supported lists (W symmetric,
	/// L hash), hashes (C/createDigest, R/K/updateDigest/hashBytes, X copy, finishDigest), ciphers
	/// (createCipher, getKeySize block bits, jW and getKeyLength key size), canonical text for
	/// signatures (J, u, v), dash escaping (n), hex (KU, ExpByteToStr, KG), files (pF, B, KK, ps)
	/// and the process-wide settings (version header, key id length, FIPS, platform AES).
	/// Messages by number (ju, getRes) are not held by this library, so they name the number.
	/// </summary>
	internal static class PgpUtilities {
		public static int geo = 8;
		private static string versionHeader = "";
		private static bool fipsOnly;
		private static bool platformAes = true;

		public static string ju(int code) { return "Error " + code; }

		public static string getRes(int code) { return ju(code); }

		public static string R() { return versionHeader; }

		public static void q(string value) { versionHeader = value ?? ""; }

		public static bool Rb() { return fipsOnly; }

		public static void u(bool value) { fipsOnly = value; }

		public static bool RR() { return platformAes; }

		public static void W(bool value) { platformAes = value; }

		/// <summary>The symmetric algorithms this library can run, most preferred first.</summary>
		public static byte[] W() { return new byte[] { 9, 8, 7, 2 }; }

		/// <summary>The hash algorithms this library can run, most preferred first (no MD5 in FIPS mode).</summary>
		public static byte[] L() { return fipsOnly ? new byte[] { 8, 9, 10, 2 } : new byte[] { 8, 9, 10, 2, 1 }; }

		public static bool KW(byte[] list, int value) { return Array.IndexOf(list, (byte)value) >= 0; }

		private static string Key(string name) { return (name ?? "").Replace("-", "").Replace("_", "").Replace(" ", "").ToUpperInvariant(); }

		public static byte km(string name) {
			switch (Key(name)) {
			case "IDEA": return 1;
			case "3DES": case "TRIPLEDES": return 2;
			case "CAST5": return 3;
			case "BLOWFISH": return 4;
			case "AES128": case "AES": return 7;
			case "AES192": return 8;
			case "AES256": return 9;
			case "TWOFISH": return 10;
			default: return 0;
			}
		}

		public static string kR(int id) {
			switch (id) {
			case 0: return "None";
			case 1: return "IDEA";
			case 2: return "3DES";
			case 3: return "CAST5";
			case 4: return "BLOWFISH";
			case 7: return "AES128";
			case 8: return "AES192";
			case 9: return "AES256";
			case 10: return "TWOFISH";
			default: return id.ToString();
			}
		}

		public static string getAlgorithmName(int id) { return kR(id); }

		public static byte jR(string name) {
			switch (Key(name)) {
			case "MD5": return 1;
			case "SHA1": case "SHA": return 2;
			case "RIPEMD160": return 3;
			case "SHA256": return 8;
			case "SHA384": return 9;
			case "SHA512": return 10;
			case "SHA224": return 11;
			default: return 0;
			}
		}

		public static string kX(int id) {
			switch (id) {
			case 1: return "MD5";
			case 2: return "SHA1";
			case 3: return "RIPEMD160";
			case 8: return "SHA256";
			case 9: return "SHA384";
			case 10: return "SHA512";
			case 11: return "SHA224";
			default: return id.ToString();
			}
		}

		public static byte ks(string name) {
			switch (Key(name)) {
			case "ZIP": case "DEFLATE": return 1;
			case "ZLIB": return 2;
			case "BZIP2": case "BZ2": return 3;
			default: return 0;
			}
		}

		public static string kA(int id) {
			switch (id) {
			case 0: return "Uncompressed";
			case 1: return "zip";
			case 2: return "zlib";
			case 3: return "bzip2";
			default: return id.ToString();
			}
		}

		public static string kF(int id) {
			switch (id) {
			case 1: return "RSA";
			case 2: return "RSA-E";
			case 3: return "RSA-S";
			case 16: return "ElGamal";
			case 17: return "DSA";
			case 18: return "ECDH";
			case 19: return "ECDSA";
			case 20: return "ElGamal-SE";
			case 22: return "EdDSA";
			default: return id.ToString();
			}
		}

		/// <summary>Key size in bits of a symmetric algorithm.</summary>
		public static int jW(int id) {
			switch (id) {
			case 2: case 8: return 192;
			case 9: case 10: return 256;
			default: return 128;
			}
		}

		public static int getKeyLength(int id) { return jW(id) / 8; }

		/// <summary>Block size in bits of a symmetric algorithm.</summary>
		public static int getKeySize(int id) { return id >= 7 ? 128 : 64; }

		/// <summary>
		/// The hash to use with a signing key: a DSA key needs a hash at least as long as its
		/// subgroup (160 bits up to 1024-bit keys, 256 above), so a shorter one is raised.
		/// </summary>
		public static byte W(int keyAlgorithm, int keyBits, byte hash) {
			if (keyAlgorithm != 17) {
				return hash;
			}
			int needed = keyBits <= 1024 ? 160 : 256;
			if (HashBits(hash) >= needed) {
				return hash;
			}
			return needed <= 160 ? (byte)2 : (byte)8;
		}

		private static int HashBits(int id) {
			switch (id) {
			case 1: return 128;
			case 2: case 3: return 160;
			case 8: return 256;
			case 9: return 384;
			case 10: return 512;
			case 11: return 224;
			default: return 0;
			}
		}

		internal static HashAlgorithmName HashName(int id) {
			switch (id) {
			case 1: return HashAlgorithmName.MD5;
			case 2: return HashAlgorithmName.SHA1;
			case 8: return HashAlgorithmName.SHA256;
			case 9: return HashAlgorithmName.SHA384;
			case 10: return HashAlgorithmName.SHA512;
			default: throw new ArchiveException(126, "Unsupported hash algorithm: " + kX(id) + ".");
			}
		}

		public static PgpCipherState C(int id) { return new PgpCipherState(IncrementalHash.CreateHash(HashName(id)), id); }

		public static PgpCipherState createDigest(int id) { return C(id); }

		public static PgpCipherState X(PgpCipherState hash) { return new PgpCipherState(hash.Hash.Clone(), hash.HashAlgorithm); }

		public static void R(PgpCipherState hash, byte[] data, int offset, int count) { hash.Hash.AppendData(data, offset, count); }

		public static void K(PgpCipherState hash, byte[] data, int count) { R(hash, data, 0, count); }

		public static void updateDigest(PgpCipherState hash, byte[] data, int count) { R(hash, data, 0, count); }

		public static void hashBytes(PgpCipherState hash, byte[] data, int count) { R(hash, data, 0, count); }

		public static void finishDigest(PgpCipherState hash, BufferState output) {
			byte[] digest = hash.Hash.GetHashAndReset();
			output.append(digest, digest.Length);
		}

		/// <summary>A cipher over the framework's AES or triple DES; CFB is OpenPGP's full-block CFB.</summary>
		public static PgpCipherState createCipher(int id, byte[] key, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding) {
			SymmetricAlgorithm cipher;
			if (id == 7 || id == 8 || id == 9) {
				cipher = Aes.Create();
			} else if (id == 2) {
				cipher = TripleDES.Create();
			} else {
				throw new ArchiveException(125, "Unsupported symmetric algorithm: " + kR(id) + ".");
			}
			byte[] material = new byte[jW(id) / 8];
			Array.Copy(key, material, Math.Min(material.Length, key.Length));
			cipher.Key = material;
			return new PgpCipherState(cipher, iv, decrypt, mode, padding);
		}

		public static void m(BufferState sessionKey, int length) { sessionKey.i(RandomNumberGenerator.GetBytes(length)); }

		public static void fillRandom(TextBuffer target, int count) {
			byte[] data = RandomNumberGenerator.GetBytes(count);
			target.L(data, data.Length);
		}

		public static void copyBytes(byte[] source, int sourceOffset, byte[] target, int targetOffset, int count) {
			if (count > 0) {
				Array.Copy(source, sourceOffset, target, targetOffset, count);
			}
		}

		public static int min(int a, int b) { return Math.Min(a, b); }

		public static void KU(byte[] data, int count, TextBuffer target) {
			for (int index = 0; data != null && index < count && index < data.Length; index++) {
				target.H(data[index].ToString("X2"));
			}
		}

		public static void ExpByteToStr(byte[] data, int count, TextBuffer target) { KU(data, count, target); }

		/// <summary>Sets the UTF-8 bytes of the text.</summary>
		public static void KU(TextBuffer target, string text) { target.P(Encoding.UTF8.GetBytes(text ?? "")); }

		/// <summary>Appends the bytes of the hex text.</summary>
		public static void KG(string hex, TextBuffer target) {
			hex = (hex ?? "").Replace(" ", "");
			for (int index = 0; index + 1 < hex.Length; index += 2) {
				target.F(Convert.ToByte(hex.Substring(index, 2), 16));
			}
		}

		public static bool jm(char value) { return Uri.IsHexDigit(value); }

		/// <summary>True when the first byte is text (an armored message), as a binary packet starts with bit 7 set.</summary>
		public static bool pm(byte first) { return (first & 0x80) == 0; }

		public static bool jq(string value) { return string.IsNullOrEmpty(value); }

		public static bool pF(string path) {
			try {
				return !string.IsNullOrEmpty(path) && File.Exists(path);
			} catch (Exception) {
				return false;
			}
		}

		public static void B(string path, TextBuffer target) {
			try {
				byte[] data = File.ReadAllBytes(path);
				target.L(data, data.Length);
			} catch (IOException ex) {
				throw new ArchiveException(115, "An I/O exception has occurred: " + ex.Message);
			}
		}

		public static void KK(string path, TextBuffer name) { name.u(Path.GetFileName(path)); }

		public static void ps(string path) { File.Delete(path); }

		public static long Rf() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }

		/// <summary>A key id as shown to the user: upper case, the last 4 or 8 bytes (geo).</summary>
		public static void m(TextBuffer keyId) {
			string text = keyId.i().ToUpperInvariant();
			if (text.Length > geo * 2) {
				text = text.Substring(text.Length - geo * 2);
			}
			keyId.u(text);
		}

		/// <summary>Appends the bytes with every line ending (CR, LF or CRLF) written as CRLF.</summary>
		public static void J(byte[] data, int count, TextBuffer target) {
			for (int index = 0; index < count; index++) {
				byte b = data[index];
				if (b == '\r') {
					target.F('\r');
					target.F('\n');
					if (index + 1 < count && data[index + 1] == '\n') {
						index++;
					}
				} else if (b == '\n') {
					target.F('\r');
					target.F('\n');
				} else {
					target.F(b);
				}
			}
		}

		/// <summary>
		/// Text as signed in canonical form: lines without trailing blanks, joined by CRLF. The
		/// last line ending stays in pending (with any partial line) so that the next piece or v
		/// decides it; binary copies the data as it is.
		/// </summary>
		public static void u(byte[] data, int count, bool binary, TextBuffer canonical, TextBuffer pending) {
			if (binary) {
				canonical.L(data, count);
				return;
			}
			pending.L(data, count);
			byte[] all = pending.q();
			int last = Array.LastIndexOf(all, (byte)'\n');
			if (last < 0) {
				return;
			}
			TextBuffer lines = new TextBuffer();
			lines.L(all, last);
			v(lines, canonical);
			pending.z(last);
		}

		/// <summary>Appends the canonical form of the whole text (see u).</summary>
		public static void v(TextBuffer input, TextBuffer output) {
			string[] lines = input.i().Split('\n');
			for (int index = 0; index < lines.Length; index++) {
				if (index > 0) {
					output.H("\r\n");
				}
				output.H(lines[index].TrimEnd(' ', '\t', '\r'));
			}
		}

		/// <summary>Appends the text dash-escaped for a clear-signed message.</summary>
		public static void n(TextBuffer target, byte[] data, int offset, int count) {
			bool lineStart = true;
			for (int index = offset; index < offset + count; index++) {
				if (lineStart && (data[index] == '-' || (data[index] == 'F' && index + 5 <= offset + count && Encoding.ASCII.GetString(data, index, 5) == "From "))) {
					target.H("- ");
				}
				target.F(data[index]);
				lineStart = data[index] == '\n';
			}
		}
	}
}
