namespace SapHana.Metadata {
	/// <summary>Logs the SignedData before it is encoded: O its signers and certificates, D its digest algorithms (level 3).</summary>
	internal static class SigningHooks {
		public static void O(ILogger2 logger, string category, SignedDataBuilder signedData) {
			if (logger != null && logger.rp() && logger.rw() >= 3) {
				logger.So(3, "Signer infos: " + signedData.n.Count + ", certificates: " + (signedData.C.Included ? signedData.C.Certificates.Count : 0), category);
			}
		}

		public static void D(ILogger2 logger, string category, SignedDataBuilder signedData) {
			if (logger != null && logger.rp() && logger.rw() >= 3) {
				foreach (DigestAlgorithmInfo algorithm in signedData.K) {
					logger.So(3, "Digest algorithm: " + algorithm.i.b + " (" + DigestNames.P(algorithm.i.b) + ")", category);
				}
			}
		}
	}
}
