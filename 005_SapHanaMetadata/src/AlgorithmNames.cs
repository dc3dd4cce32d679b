/*
 * Translates S/MIME content-encryption algorithm names to OIDs and back; input that neither switch
 * knows is returned unchanged, so either method also accepts a value already in the other form.
 */
namespace SapHana.Metadata {
	/// <summary>Content encryption algorithms of S/MIME: H gives the OID of a name, L the name of an OID.</summary>
	internal static class AlgorithmNames {
		public static string H(string name) {
			// Hyphens and underscores are dropped and case is folded first, so "aes-256",
			// "AES_256" and "Aes256" all match AES256.
			switch ((name ?? "").Replace("-", "").Replace("_", "").ToUpperInvariant()) {
			case "AES": case "AES128": case "AESCBC128": return "2.16.840.1.101.3.4.1.2";
			case "AES192": case "AESCBC192": return "2.16.840.1.101.3.4.1.22";
			case "AES256": case "AESCBC256": return "2.16.840.1.101.3.4.1.42";
			case "AESGCM": case "AESGCM128": return "2.16.840.1.101.3.4.1.6";
			case "AESGCM192": return "2.16.840.1.101.3.4.1.26";
			case "AESGCM256": return "2.16.840.1.101.3.4.1.46";
			case "RC2": case "RC2CBC40": case "RC2CBC64": case "RC2CBC128": return "1.2.840.113549.3.2";
			case "3DES": case "DESEDE": case "TRIPLEDES": case "DESEDE3CBC": return "1.2.840.113549.3.7";
			case "DES": case "DESCBC": return "1.3.14.3.2.7";
			default: return name ?? "";
			}
		}

		public static string L(string oid) {
			switch (oid ?? "") {
			// Key size is not kept: H("AES256") gives the 256-bit OID, and L of that gives plain
			// "AES".
			case "2.16.840.1.101.3.4.1.2": case "2.16.840.1.101.3.4.1.22": case "2.16.840.1.101.3.4.1.42": return "AES";
			case "2.16.840.1.101.3.4.1.6": case "2.16.840.1.101.3.4.1.26": case "2.16.840.1.101.3.4.1.46": return "AESGCM";
			case "1.2.840.113549.3.2": return "RC2";
			case "1.2.840.113549.3.7": return "3DES";
			case "1.3.14.3.2.7": return "DES";
			default: return oid ?? "";
			}
		}
	}
}
