using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// A SUBSCRIBE or UNSUBSCRIBE the client waits to see acknowledged: its topics (v, first topic
	/// L) and requested QoS levels (J). q and u take the SUBACK or UNSUBACK and keep its reason
	/// codes (t), one per topic: the last bytes of the acknowledgement's body.
	/// </summary>
	internal sealed class SubscriptionPacket : MqttPacket
	{
		private string[] topics = new string[0];
		private int[] qosLevels = new int[0];
		private byte[] reasonCodes = new byte[0];

		public SubscriptionPacket() : base(8)
		{
		}

		public string[] v() { return topics; }
		public new int[] J() { return qosLevels; }
		public new byte[] t() { return reasonCodes; }
		public new string L() { return topics.Length > 0 ? topics[0] : ""; }

		public void q(MqttPacket suback) { reasonCodes = ReasonCodes(suback); }
		public void u(MqttPacket unsuback) { reasonCodes = ReasonCodes(unsuback); }

		private byte[] ReasonCodes(MqttPacket ack)
		{
			byte[] content = ack.body ?? new byte[0];
			int count = topics.Length > 0 ? Math.Min(topics.Length, Math.Max(0, content.Length - 2)) : Math.Max(0, content.Length - 2);
			byte[] codes = new byte[count];
			Buffer.BlockCopy(content, content.Length - count, codes, 0, count);
			return codes;
		}
	}
}
