using System;
using System.Formats.Asn1;
using System.IO;

namespace SapHana.Metadata {
	/// <summary>
	/// CMS ContentInfo (RFC 5652): g.b is the content type OID, dzs.L the content. B encodes it in
	/// BER with open (indefinite) lengths around the content, so that a signed message can be
	/// streamed: SignedDataResult.bqb marks where the streamed content octets go. The nested types
	/// are the pieces SignedDataBuilder and the data sources are made of.
	/// </summary>
	internal sealed class ContentInfoBuilder {
		/// <summary>An object identifier held by a structure (b is its dotted text).</summary>
		internal sealed class ObjectId {
			public string b = "";
		}

		/// <summary>Something that writes itself into an encoding.</summary>
		internal abstract class Part {
			internal abstract void Encode(Writer writer, bool streamed);
		}

		/// <summary>The explicitly tagged content of a structure: L is the part, i(true) streams it.</summary>
		internal sealed class Content {
			public Part L;
			private bool streamed;

			public void i(bool value) { streamed = value; }

			internal void Encode(Writer writer) {
				if (L == null) {
					return;
				}
				writer.Open(0xA0);
				L.Encode(writer, streamed);
				writer.Close();
			}
		}

		/// <summary>BER output with open lengths; Mark notes where streamed content is put.</summary>
		internal sealed class Writer {
			private readonly MemoryStream output = new MemoryStream();
			internal int Split = -1;

			internal void Open(int tag) {
				output.WriteByte((byte)tag);
				output.WriteByte(0x80);
			}

			internal void Close() {
				output.WriteByte(0);
				output.WriteByte(0);
			}

			internal void Raw(byte[] data) { output.Write(data, 0, data.Length); }

			internal void Mark() { Split = (int)output.Length; }

			internal byte[] ToArray() { return output.ToArray(); }
		}

		public ObjectId g = new ObjectId();
		public Content dzs = new Content();

		internal static byte[] Oid(string value) {
			AsnWriter writer = new AsnWriter(AsnEncodingRules.DER);
			writer.WriteObjectIdentifier(value);
			return writer.Encode();
		}

		/// <summary>A DER element with the tag around the given encoded parts.</summary>
		internal static byte[] Der(int tag, params byte[][] parts) {
			MemoryStream content = new MemoryStream();
			foreach (byte[] part in parts) {
				content.Write(part, 0, part.Length);
			}
			MemoryStream result = new MemoryStream();
			result.WriteByte((byte)tag);
			long length = content.Length;
			if (length < 128) {
				result.WriteByte((byte)length);
			} else {
				int count = length > 0xFFFFFF ? 4 : length > 0xFFFF ? 3 : length > 0xFF ? 2 : 1;
				result.WriteByte((byte)(0x80 | count));
				for (int index = count - 1; index >= 0; index--) {
					result.WriteByte((byte)(length >> (8 * index)));
				}
			}
			content.WriteTo(result);
			return result.ToArray();
		}

		public SignedDataResult B() {
			Writer writer = new Writer();
			writer.Open(0x30);
			writer.Raw(Oid(g.b));
			dzs.Encode(writer);
			writer.Close();
			byte[] encoded = writer.ToArray();
			return new SignedDataResult(encoded, writer.Split < 0 ? encoded.Length : writer.Split);
		}
	}
}
