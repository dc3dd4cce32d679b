using System;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// An MQTT PUBLISH: topic (L), payload (G), duplicate (t) and retain (J) flags, the delivery
	/// state the client tracks (L(int)/v()), the time it was last encoded for sending (q) and the
	/// MQTT 5 user properties. An incoming one is parsed up to its properties: v(true) marks it as
	/// MQTT 5 so the caller reads the property block next, and the payload is what follows.
	/// </summary>
	internal sealed class PublishPacket : MqttPacket
	{
		private string topic;
		private byte[] payload;
		private int state;
		private bool mqtt5;
		private StringList userNames = new StringList();
		private StringList userValues = new StringList();

		public PublishPacket(bool duplicate, int qos, bool retain, string topic, int packetId, byte[] payload) : base(3)
		{
			flags = (duplicate ? 0x08 : 0) | ((qos & 0x03) << 1) | (retain ? 0x01 : 0);
			this.topic = topic ?? "";
			this.packetId = packetId;
			this.payload = payload ?? new byte[0];
			encodedAt = ArrayUtil.W();
		}

		internal PublishPacket(int flags, byte[] content, byte[] raw) : base(3, flags, content, raw)
		{
			topic = Encoding.UTF8.GetString(B(F()));
			if (base.t() > 0) packetId = F();
		}

		public new string L() { return topic; }
		public void L(int value) { state = value; }
		public int v() { return state; }
		public new long q() { return encodedAt; }
		public new bool t() { return (flags & 0x08) != 0; }
		public new bool J() { return (flags & 0x01) != 0; }

		/// <summary>Sets the duplicate flag (a resend).</summary>
		public void K(bool duplicate)
		{
			flags = duplicate ? flags | 0x08 : flags & ~0x08;
		}

		public new byte[] G()
		{
			if (payload != null) return payload;
			byte[] rest = new byte[body.Length - cursor];
			Buffer.BlockCopy(body, cursor, rest, 0, rest.Length);
			return rest;
		}

		public void v(bool isMqtt5) { mqtt5 = isMqtt5; }

		/// <summary>Keeps the user properties ("name:value" entries named UserProperty) of a property list.</summary>
		public void v(StringList ids, StringList values)
		{
			userNames = new StringList();
			userValues = new StringList();
			for (int i = 0; i < ids.K(); i++)
			{
				if (!"UserProperty".Equals(ids.W(i))) continue;
				string entry = values.W(i);
				int colon = entry.IndexOf(':');
				userNames.X(colon < 0 ? entry : entry.Substring(0, colon));
				userValues.X(colon < 0 ? "" : entry.Substring(colon + 1));
			}
		}

		/// <summary>Appends the user property names and values to the given lists.</summary>
		public void L(StringList names, StringList values)
		{
			for (int i = 0; i < userNames.K(); i++)
			{
				names.X(userNames.W(i));
				values.X(userValues.W(i));
			}
		}

		/// <summary>Replaces the user properties with the given names and values.</summary>
		public void J(StringList names, StringList values)
		{
			userNames = new StringList();
			userValues = new StringList();
			for (int i = 0; i < names.K(); i++)
			{
				userNames.X(names.W(i));
				userValues.X(i < values.K() ? values.W(i) : "");
			}
		}

		protected override byte[] BuildBody()
		{
			PacketBuffer content = new PacketBuffer();
			byte[] name = Encoding.UTF8.GetBytes(topic);
			content.WriteUInt16(name.Length);
			content.Write(name);
			if (base.t() > 0) content.WriteUInt16(packetId);
			if (mqtt5)
			{
				PacketBuffer props = new PacketBuffer();
				for (int i = 0; i < userNames.K(); i++)
				{
					props.WriteByte(38);
					WriteText(props, userNames.W(i));
					WriteText(props, userValues.W(i));
				}
				WriteVariableLength(content, props.Length);
				content.Write(props.ToArray());
			}
			content.Write(G());
			return content.ToArray();
		}

		private static void WriteText(PacketBuffer buffer, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
			buffer.WriteUInt16(bytes.Length);
			buffer.Write(bytes);
		}
	}
}
