using System;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// One MQTT control packet. An outgoing packet is built from its type: W sets the QoS bits of
	/// the fixed header, O/J/m/C append a byte, a 16-bit value, a length-prefixed UTF-8 string or
	/// raw bytes, and dj gives the framed bytes. An incoming packet (z) keeps its body and a read
	/// cursor: H, F, vL and B read a byte, a 16-bit value, a variable-length integer and a byte run.
	/// </summary>
	internal class MqttPacket
	{
		private static readonly string[] TypeNames = { "RESERVED", "CONNECT", "CONNACK", "PUBLISH", "PUBACK", "PUBREC", "PUBREL", "PUBCOMP", "SUBSCRIBE", "SUBACK", "UNSUBSCRIBE", "UNSUBACK", "PINGREQ", "PINGRESP", "DISCONNECT", "AUTH" };

		protected int type;
		protected int flags;
		protected int packetId = -1;
		internal byte[] body;
		protected int cursor;
		private PacketBuffer builder;
		private byte[] raw;
		protected long encodedAt;

		public MqttPacket(int type)
		{
			this.type = type;
			builder = new PacketBuffer();
		}

		/// <summary>A packet given as its complete wire bytes, sent as is.</summary>
		public MqttPacket(byte[] packet)
		{
			raw = packet ?? new byte[0];
			type = raw.Length > 0 ? (raw[0] >> 4) & 0x0F : 0;
			flags = raw.Length > 0 ? raw[0] & 0x0F : 0;
		}

		/// <summary>Parses an incoming packet's fixed header flags and body.</summary>
		protected MqttPacket(int type, int flags, byte[] body, byte[] raw)
		{
			this.type = type;
			this.flags = flags;
			this.body = body;
			this.raw = raw;
			if (body.Length >= 2 && ((type >= 4 && type <= 11)))
				packetId = (body[0] << 8) | body[1];
		}

		public int L() { return type; }
		public int t() { return (flags >> 1) & 0x03; }
		public int G() { return packetId; }
		public int q() { return body != null ? body.Length : builder != null ? builder.Length : 0; }

		public void W(int qos) { flags = (flags & ~0x06) | ((qos & 0x03) << 1); }
		public void O(int value) { builder.WriteByte(value); }
		public void J(int value) { builder.WriteUInt16(value); }
		public void C(byte[] data) { builder.Write(data); }

		public void m(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
			builder.WriteUInt16(bytes.Length);
			builder.Write(bytes);
		}

		private void Need(int count)
		{
			if (body == null || cursor + count > body.Length)
				throw new ArchiveException(601, "Malformed MQTT packet; unexpected end of data.");
		}

		public int H()
		{
			Need(1);
			return body[cursor++];
		}

		public int F()
		{
			Need(2);
			int value = (body[cursor] << 8) | body[cursor + 1];
			cursor += 2;
			return value;
		}

		public int vL()
		{
			int value = 0;
			for (int shift = 0; shift < 28; shift += 7)
			{
				int b = H();
				value |= (b & 0x7F) << shift;
				if ((b & 0x80) == 0) return value;
			}
			throw new ArchiveException(601, "Malformed MQTT packet; invalid variable length.");
		}

		public byte[] B(int length)
		{
			Need(length);
			byte[] result = new byte[length];
			Buffer.BlockCopy(body, cursor, result, 0, length);
			cursor += length;
			return result;
		}

		/// <summary>The framed bytes: fixed header, remaining length and body.</summary>
		public byte[] dj()
		{
			encodedAt = ArrayUtil.W();
			if (raw != null) return raw;
			return Frame(type, flags, BuildBody());
		}

		protected virtual byte[] BuildBody()
		{
			return builder != null ? builder.ToArray() : body;
		}

		protected static byte[] Frame(int type, int flags, byte[] content)
		{
			PacketBuffer frame = new PacketBuffer();
			frame.WriteByte((type << 4) | (flags & 0x0F));
			WriteVariableLength(frame, content.Length);
			frame.Write(content);
			return frame.ToArray();
		}

		protected static void WriteVariableLength(PacketBuffer buffer, int value)
		{
			do
			{
				int b = value % 128;
				value /= 128;
				buffer.WriteByte(value > 0 ? b | 0x80 : b);
			} while (value > 0);
		}

		/// <summary>Reads a variable-length integer; used[0], when given, receives its byte count.</summary>
		public static int H(PacketBuffer buffer, int[] used)
		{
			int value = 0;
			for (int i = 0; i < 4; i++)
			{
				int b = buffer.ReadByte();
				value |= (b & 0x7F) << (7 * i);
				if ((b & 0x80) == 0)
				{
					if (used != null && used.Length > 0) used[0] = i + 1;
					return value;
				}
			}
			throw new ArchiveException(601, "Malformed MQTT packet; invalid variable length.");
		}

		public static string v(int packetType)
		{
			return packetType >= 0 && packetType < TypeNames.Length ? TypeNames[packetType] : "UNKNOWN";
		}

		/// <summary>
		/// Takes one complete packet off the front of the buffer, or answers null (leaving the
		/// buffer as is) until all of it has arrived. A PUBLISH comes back as a PublishPacket.
		/// </summary>
		public static MqttPacket z(ByteBuffer input)
		{
			int available = input.GetLength();
			if (available < 2) return null;
			byte[] head = input.GetRange(0, Math.Min(available, 5));
			int length = 0;
			int pos = 1;
			while (true)
			{
				if (pos >= head.Length) return null;
				int b = head[pos];
				length |= (b & 0x7F) << (7 * (pos - 1));
				pos++;
				if ((b & 0x80) == 0) break;
				if (pos > 4) throw new ArchiveException(601, "Malformed MQTT packet; invalid remaining length.");
			}
			if (available < pos + length) return null;
			byte[] raw = input.GetRange(0, pos + length);
			input.RemoveRange(0, pos + length);
			byte[] content = new byte[length];
			Buffer.BlockCopy(raw, pos, content, 0, length);
			int packetType = (raw[0] >> 4) & 0x0F;
			if (packetType == 3) return new PublishPacket(raw[0] & 0x0F, content, raw);
			return new MqttPacket(packetType, raw[0] & 0x0F, content, raw);
		}
	}
}
