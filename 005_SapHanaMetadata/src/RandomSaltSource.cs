using System.Security.Cryptography;

namespace SapHana.Metadata {
	/// <summary>
	/// Makes random bytes from the framework's cryptographic generator: t sets the length, u makes
	/// a new value, O() returns it. O(name) reads a setting by name.
	/// </summary>
	internal sealed class RandomSaltSource {
		private int length = 16;
		private byte[] value = new byte[0];

		public void t(int count) { length = count; }

		public void u() { value = RandomNumberGenerator.GetBytes(length); }

		public byte[] O() { return value; }

		public string O(string name) {
			switch ((name ?? "").ToLowerInvariant()) {
			case "length": return length.ToString();
			case "value": return StringUtil.ajU(value);
			default: return "";
			}
		}
	}
}
