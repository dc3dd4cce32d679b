namespace SapHana.Metadata {
	/// <summary>WH gives the common name of a distinguished name (the whole name when it has none).</summary>
	internal static class CertificateNames {
		public static string WH(string subject) {
			foreach (string part in (subject ?? "").Split(',')) {
				string item = part.Trim();
				if (item.StartsWith("CN=", System.StringComparison.OrdinalIgnoreCase)) {
					return item.Substring(3).Trim('"');
				}
			}
			return subject ?? "";
		}
	}
}
