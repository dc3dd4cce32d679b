using System;

namespace SapHana.Metadata {
	/// <summary>
	/// An OpenPGP packet. It keeps its encoded form (W/X, loaded with W(bytes, count)) and its
	/// fields, which are read from the encoded form on first use (checkData, ReadBody) and written
	/// back when changed (setDirty, WriteBody). P is the tag, L empties the packet, WW and ToString
	/// describe it; readInt, readRemaining and readS2K read the body, writeInt/L and writeS2K write it.
	/// </summary>
	internal class PgpObjectBase {
		private int tag;
		private byte[] raw;
		private int bodyStart;
		private int cursor;
		private bool parsed = true;
		private bool dirty;
		protected internal TextBuffer sb = new TextBuffer();

		public PgpObjectBase() {
		}

		internal PgpObjectBase(int tag) {
			this.tag = tag;
		}

		public int P() { return tag; }

		protected void setPacketTag(int value) { tag = value; }

		/// <summary>0 writes an old-format header, 1 a new-format one.</summary>
		public virtual int GetFormatCode() { return 1; }

		internal bool IsEmpty() { return raw == null && !dirty; }

		protected void checkData() {
			if (!parsed) {
				parsed = true;
				cursor = bodyStart;
				ReadBody();
			}
		}

		protected void setDirty() {
			parsed = true;
			dirty = true;
		}

		public void L() {
			raw = null;
			parsed = true;
			dirty = false;
		}

		/// <summary>Loads the packet from its encoded form (header and body).</summary>
		public void W(byte[] data, int count) {
			if (data == null || count <= 0) {
				L();
				return;
			}
			raw = new byte[count];
			Array.Copy(data, raw, count);
			int first = raw[0];
			if ((first & 0x80) == 0) {
				throw new ArchiveException(123, "Invalid packet header.");
			}
			int position = 1;
			if ((first & 0x40) != 0) {
				tag = first & 0x3F;
				int octet = position < count ? raw[position++] : 0;
				if (octet >= 192 && octet < 224) {
					position++;
				} else if (octet == 255) {
					position += 4;
				}
			} else {
				tag = (first >> 2) & 0x0F;
				int type = first & 3;
				position += type == 0 ? 1 : type == 1 ? 2 : type == 2 ? 4 : 0;
			}
			bodyStart = Math.Min(position, count);
			parsed = false;
			dirty = false;
		}

		/// <summary>The encoded packet, written from the fields when they changed.</summary>
		public byte[] W() {
			Encode();
			return (byte[])raw.Clone();
		}

		public int X() {
			Encode();
			return raw.Length;
		}

		private void Encode() {
			if (raw != null && !dirty) {
				return;
			}
			TextBuffer body = new TextBuffer();
			WriteBody(body);
			TextBuffer encoded = new TextBuffer();
			WriteHeader(encoded, tag, body.u(), GetFormatCode());
			encoded.L(body.q(), body.u());
			byte[] data = encoded.q();
			W(data, data.Length);
			parsed = true;
		}

		internal static void WriteHeader(TextBuffer target, int tag, int length, int format) {
			if (format == 0 && tag < 16) {
				int type = length < 256 ? 0 : length < 65536 ? 1 : 2;
				target.F(0x80 | tag << 2 | type);
				L(target, length, type == 0 ? 1 : type == 1 ? 2 : 4);
				return;
			}
			target.F(0xC0 | tag);
			WriteLength(target, length);
		}

		internal static void WriteLength(TextBuffer target, int length) {
			if (length < 192) {
				target.F(length);
			} else if (length < 8384) {
				target.F(((length - 192) >> 8) + 192);
				target.F(length - 192);
			} else {
				target.F(255);
				L(target, length, 4);
			}
		}

		/// <summary>The body bytes after the header of the encoded packet.</summary>
		internal byte[] Body() {
			Encode();
			return RawBody();
		}

		private byte[] RawBody() {
			byte[] body = new byte[raw.Length - bodyStart];
			Array.Copy(raw, bodyStart, body, 0, body.Length);
			return body;
		}

		/// <summary>Reads body bytes; streamed packets read them from their container.</summary>
		internal virtual int ReadBodyBytes(byte[] buffer, int offset, int count) {
			if (raw == null) {
				return 0;
			}
			int n = Math.Min(count, raw.Length - cursor);
			if (n <= 0) {
				return 0;
			}
			Array.Copy(raw, cursor, buffer, offset, n);
			cursor += n;
			return n;
		}

		internal virtual bool BodyInMemory() { return true; }

		protected int readInt(int bytes) {
			byte[] one = new byte[1];
			int value = 0;
			for (int i = 0; i < bytes; i++) {
				if (ReadBodyBytes(one, 0, 1) < 1) {
					throw new ArchiveException(108, "Unexpected end of packet data.");
				}
				value = value << 8 | one[0];
			}
			return value;
		}

		/// <summary>Reads count bytes, or with -1 the rest of a body held in memory.</summary>
		protected void readRemaining(TextBuffer target, int count) {
			if (count < 0 && !BodyInMemory()) {
				return;
			}
			byte[] buffer = new byte[8192];
			int left = count;
			while (count < 0 || left > 0) {
				int n = ReadBodyBytes(buffer, 0, count < 0 ? buffer.Length : Math.Min(left, buffer.Length));
				if (n <= 0) {
					if (count >= 0) {
						throw new ArchiveException(108, "Unexpected end of packet data.");
					}
					break;
				}
				target.L(buffer, n);
				left -= n;
			}
		}

		protected void readS2K(S2K s2k) {
			int type = readInt(1);
			int hash = readInt(1);
			TextBuffer salt = new TextBuffer();
			int count = 0;
			if (type == 1 || type == 3) {
				readRemaining(salt, 8);
			}
			if (type == 3) {
				count = readInt(1);
			}
			s2k.Set(type, hash, salt.q(), count);
		}

		/// <summary>Reads a multiprecision integer (bit count, then the big-endian bytes).</summary>
		protected internal byte[] readMpi() {
			int bits = readInt(2);
			TextBuffer value = new TextBuffer();
			readRemaining(value, (bits + 7) / 8);
			return value.q();
		}

		internal static void WriteMpi(TextBuffer target, byte[] value) {
			int start = 0;
			while (start < value.Length - 1 && value[start] == 0) {
				start++;
			}
			int bits = (value.Length - start) * 8;
			for (int mask = 0x80; bits > 0 && (value[start] & mask) == 0; mask >>= 1) {
				bits--;
			}
			L(target, bits, 2);
			target.L(StringUtil2.subArray(value, start, value.Length - start), value.Length - start);
		}

		public static void L(TextBuffer target, int value, int bytes) {
			for (int i = bytes - 1; i >= 0; i--) {
				target.F((int)((uint)value >> (8 * i)));
			}
		}

		public static void writeInt(TextBuffer target, int value, int bytes) { L(target, value, bytes); }

		public static void writeS2K(TextBuffer target, S2K s2k) {
			target.F(s2k.Type);
			target.F(s2k.Hash);
			if (s2k.Type == 1 || s2k.Type == 3) {
				target.L(s2k.Salt, 8);
			}
			if (s2k.Type == 3) {
				target.F(s2k.Count);
			}
		}

		protected internal virtual void ReadBody() {
		}

		/// <summary>Writes the fields; a packet that holds no fields of its own keeps its loaded body.</summary>
		protected internal virtual void WriteBody(TextBuffer output) {
			if (raw != null) {
				output.L(RawBody(), raw.Length - bodyStart);
			}
		}

		public string WW() {
			return GetType().Name + " (tag " + tag + ")";
		}

		public override string ToString() {
			sb.u("Packet: ");
			sb.H(GetType().Name);
			sb.H("\r\n\tTag: ");
			sb.v(tag);
			return sb.i();
		}

		public static void q(TextBuffer target, ObjectList packets, bool detailed) {
			for (int index = 0; index < packets.Count; index++) {
				PgpObjectBase packet = (PgpObjectBase)packets[index];
				target.H(detailed ? packet.ToString() : packet.WW());
				target.H("\r\n");
			}
		}
	}
}
