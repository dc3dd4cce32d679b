namespace SapHana.Metadata {
	/// <summary>P gives the name of a digest algorithm OID (the OID itself when unknown).</summary>
	internal static class DigestNames {
		public static string P(string oid) {
			switch (oid ?? "") {
			case "1.3.14.3.2.26": return "sha1";
			case "1.2.840.113549.2.5": return "md5";
			case "2.16.840.1.101.3.4.2.4": return "sha224";
			case "2.16.840.1.101.3.4.2.1": return "sha256";
			case "2.16.840.1.101.3.4.2.2": return "sha384";
			case "2.16.840.1.101.3.4.2.3": return "sha512";
			default: return oid ?? "";
			}
		}
	}
}
