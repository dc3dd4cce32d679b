/*
 * Converts OpenPGP packet bytes to packet objects and back. Both parsers decode the old and new
 * header formats the same way and pick a packet class by tag through Create. Packets that are not
 * streamed are stored by Add with a freshly written header, so a body that arrived in
 * partial-length chunks is kept as one packet. The streaming reader takes its bytes through
 * ReadByte and NeedByte, which retry while the container returns zero bytes.
 */
using System;
using System.IO;

namespace SapHana.Metadata {
	/// <summary>
	/// Splits OpenPGP data into packets and joins packets into data: H parses bytes held in memory,
	/// y reads the next packet from a container (data packets stay attached to it and are
	/// streamed), J writes packets, C tells an empty packet.
	/// </summary>
	internal static class PacketUtilities {
		/// <summary>
		/// Used only in y, to drain the body of a packet that is not streamed, with the length,
		/// partial and open handling it inherits.
		/// </summary>
		private sealed class BodyReader : BufferedPacketBase {
		}

		/// <summary>
		/// Tags 5 and 7 share one class, and any tag not listed, such as 10 or 12, falls back to a
		/// plain object that holds the tag.
		/// </summary>
		internal static PgpObjectBase Create(int tag) {
			switch (tag) {
			case 1: return new PgpEncryptedKeyPacket();
			case 2: return new KeyPacket();
			case 3: return new SymmetricKeyEncryptedSessionKeyPacket();
			case 4: return new PgpOnePassSignaturePacket();
			case 5: case 7: return new KeyTypeVerifier();
			case 6: return new SignatureVerifier();
			case 8: return new CompressedDataPacket();
			case 9: return new SymmetricEncryptedDataPacket();
			case 11: return new PgpLiteralDataPacket();
			case 13: return new UserIdPacket();
			case 14: return new DefaultVerifier();
			case 17: return new AttributeHeader();
			case 18: return new SymmetricEncryptedIntegrityPacket();
			default: return new PgpObjectBase(tag);
			}
		}

		public static bool C(PgpObjectBase packet) { return packet == null || packet.IsEmpty(); }

		/// <summary>
		/// The output is each packet's encoded bytes, concatenated in list order.
		/// </summary>
		public static void J(ObjectList packets, TextBuffer target) {
			for (int index = 0; index < packets.Count; index++) {
				byte[] data = ((PgpObjectBase)packets[index]).W();
				target.L(data, data.Length);
			}
		}

		/// <summary>
		/// The header is rebuilt from the tag and the joined body length, so the stored bytes form
		/// a single packet even when the input used partial lengths.
		/// </summary>
		private static void Add(ObjectList packets, int tag, byte[] body, int length) {
			PgpObjectBase packet = Create(tag);
			TextBuffer encoded = new TextBuffer();
			PgpObjectBase.WriteHeader(encoded, tag, length, 1);
			encoded.L(body, length);
			packet.W(encoded.q(), encoded.u());
			packets.Add(packet);
		}

		/// <summary>Parses all packets of the data; partial lengths are joined.</summary>
		public static void H(ObjectList packets, byte[] data, int count) {
			int position = 0;
			while (position < count) {
				int first = data[position++];
				// Bit 7 must be set in every packet header, and bit 6 then selects the new format.
				if ((first & 0x80) == 0) {
					throw new ArchiveException(123, "Invalid packet header.");
				}
				MemoryStream body = new MemoryStream();
				int tag;
				if ((first & 0x40) != 0) {
					tag = first & 0x3F;
					bool more = true;
					while (more) {
						more = false;
						int octet = Byte(data, count, ref position);
						long length;
						// A new-format length: octets 200 and 10 give ((200-192)<<8)+10+192 =
						// 2250, and 255 is followed by a four-byte big-endian length.
						if (octet < 192) {
							length = octet;
						} else if (octet < 224) {
							length = ((octet - 192) << 8) + Byte(data, count, ref position) + 192;
						} else if (octet == 255) {
							length = (long)Byte(data, count, ref position) << 24 | (long)Byte(data, count, ref position) << 16 | (long)Byte(data, count, ref position) << 8 | (long)Byte(data, count, ref position);
						} else {
							// Octets 224 to 254 mark a partial chunk of 1<<(octet&0x1F) bytes, so
							// 226 gives 4, and another length octet follows the chunk.
							length = 1L << (octet & 0x1F);
							more = true;
						}
						Copy(data, count, ref position, length, body);
					}
				} else {
					// Old format: the tag is bits 2 to 5, and the low two bits give a 1, 2 or 4
					// byte length, while type 3 takes everything left in the data.
					tag = (first >> 2) & 0x0F;
					int type = first & 3;
					long length = count - position;
					if (type < 3) {
						length = 0;
						for (int i = 0, n = type == 0 ? 1 : type == 1 ? 2 : 4; i < n; i++) {
							length = length << 8 | (long)Byte(data, count, ref position);
						}
					}
					Copy(data, count, ref position, length, body);
				}
				Add(packets, tag, body.ToArray(), (int)body.Length);
			}
		}

		private static int Byte(byte[] data, int count, ref int position) {
			// Byte and Copy throw instead of reading past count, so a truncated length or body
			// fails with the same error.
			if (position >= count) {
				throw new ArchiveException(108, "Unexpected end of packet data.");
			}
			return data[position++];
		}

		private static void Copy(byte[] data, int count, ref int position, long length, MemoryStream body) {
			if (length > count - position) {
				throw new ArchiveException(108, "Unexpected end of packet data.");
			}
			body.Write(data, position, (int)length);
			position += (int)length;
		}

		private static int ReadByte(PgpPacketContainer container) {
			byte[] one = new byte[1];
			int n;
			do {
				// Retries while the container returns zero bytes; a negative count means end of
				// data and is returned as -1.
				n = container.wx(one, 1);
			} while (n == 0);
			return n < 0 ? -1 : one[0];
		}

		private static int NeedByte(PgpPacketContainer container) {
			int value = ReadByte(container);
			if (value < 0) {
				throw new ArchiveException(108, "Unexpected end of packet data.");
			}
			return value;
		}

		/// <summary>
		/// Reads the next packet of the container into packets (nothing at the end). Data packets
		/// are attached to the container and read as they are used; the others are read whole.
		/// </summary>
		public static void y(PgpPacketContainer container, ObjectList packets) {
			int first = ReadByte(container);
			// The end of the container is not an error here, and packets is left unchanged.
			if (first < 0) {
				return;
			}
			if ((first & 0x80) == 0) {
				throw new ArchiveException(123, "Invalid packet header.");
			}
			int tag;
			long length = 0;
			bool partial = false;
			bool open = false;
			if ((first & 0x40) != 0) {
				tag = first & 0x3F;
				int octet = NeedByte(container);
				if (octet < 192) {
					length = octet;
				} else if (octet < 224) {
					length = ((octet - 192) << 8) + NeedByte(container) + 192;
				} else if (octet == 255) {
					length = (long)NeedByte(container) << 24 | (long)NeedByte(container) << 16 | (long)NeedByte(container) << 8 | (long)NeedByte(container);
				} else {
					length = 1L << (octet & 0x1F);
					partial = true;
				}
			} else {
				tag = (first >> 2) & 0x0F;
				int type = first & 3;
				// Type 3 reads no length octets, leaves length at 0 and marks the body as running
				// to the end of the container.
				if (type == 3) {
					open = true;
				}
				for (int i = 0, n = type == 0 ? 1 : type == 1 ? 2 : type == 2 ? 4 : 0; i < n; i++) {
					length = length << 8 | (long)NeedByte(container);
				}
			}
			PgpObjectBase packet = Create(tag);
			// Streamed packets keep the container and read their body later, as it is used.
			if (packet is BufferedPacketBase) {
				((BufferedPacketBase)packet).Attach(container, length, partial, open);
				packets.Add(packet);
				return;
			}
			// Other packets are read whole, 8192 bytes at a time until the reader returns 0, and
			// are then re-encoded by Add.
			BodyReader reader = new BodyReader();
			reader.Attach(container, length, partial, open);
			TextBuffer body = new TextBuffer();
			byte[] buffer = new byte[8192];
			int read;
			while ((read = reader.L(buffer, buffer.Length)) > 0) {
				body.L(buffer, read);
			}
			Add(packets, tag, body.q(), body.u());
		}
	}
}
