using System.Collections.Generic;

namespace SapHana.Metadata {
	/// <summary>The certificates of a SignedData (DER each); i sets whether they are written (they are by default).</summary>
	internal sealed class SignerInfoCollection {
		internal readonly List<byte[]> Certificates = new List<byte[]>();
		internal bool Included = true;

		public void i(bool value) { Included = value; }

		internal void Add(byte[] certificate) {
			foreach (byte[] present in Certificates) {
				if (System.Linq.Enumerable.SequenceEqual(present, certificate)) {
					return;
				}
			}
			Certificates.Add(certificate);
		}
	}
}
