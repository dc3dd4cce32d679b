/*
 * Encodes a CMS SignedData as DER, writing straight into the writer. An outer SEQUENCE holds, in
 * order, the version INTEGER, a SET of the digest algorithm encodings, the encapsulated content
 * SEQUENCE (type OID then content), the certificates under context tag [0], and a SET of the
 * signer infos.
 */
using System.Collections.Generic;

namespace SapHana.Metadata {
	/// <summary>
	/// CMS SignedData: g.g the version, K the digest algorithms, F the encapsulated content (F.g.b
	/// its type, F.dzs its content), C the certificates, n the encoded SignerInfos.
	/// </summary>
	internal sealed class SignedDataBuilder : ContentInfoBuilder.Part {
		internal sealed class Version {
			public int g;
		}

		internal sealed class Items<T> : List<T> {
			public void H(T item) { Add(item); }
		}

		internal sealed class Encapsulated {
			public ContentInfoBuilder.ObjectId g = new ContentInfoBuilder.ObjectId();
			public ContentInfoBuilder.Content dzs = new ContentInfoBuilder.Content();
		}

		public Version g = new Version();
		public Items<DigestAlgorithmInfo> K = new Items<DigestAlgorithmInfo>();
		public Encapsulated F = new Encapsulated();
		public SignerInfoCollection C = new SignerInfoCollection();
		public Items<byte[]> n = new Items<byte[]>();

		internal override void Encode(ContentInfoBuilder.Writer writer, bool streamed) {
			writer.Open(0x30);
			// The version is written as a single content byte, the low byte of g.g.
			writer.Raw(ContentInfoBuilder.Der(0x02, new byte[] { (byte)g.g }));
			List<byte[]> digests = new List<byte[]>();
			foreach (DigestAlgorithmInfo algorithm in K) {
				digests.Add(algorithm.Encode());
			}
			writer.Raw(ContentInfoBuilder.Der(0x31, digests.ToArray()));
			// This inner SEQUENCE is closed before the certificates are written, so they sit
			// beside the content and not inside it.
			writer.Open(0x30);
			writer.Raw(ContentInfoBuilder.Oid(F.g.b));
			F.dzs.Encode(writer);
			writer.Close();
			// No [0] is written either when i(false) turned certificates off or when none were
			// added, so an empty [0] never appears.
			if (C.Included && C.Certificates.Count > 0) {
				writer.Raw(ContentInfoBuilder.Der(0xA0, C.Certificates.ToArray()));
			}
			// The signer infos in n are already encoded; they are written as given, and an empty
			// SET is written when n is empty.
			writer.Raw(ContentInfoBuilder.Der(0x31, n.ToArray()));
			writer.Close();
		}
	}
}
