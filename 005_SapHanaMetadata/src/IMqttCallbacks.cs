/*
 * Declares the callbacks an MQTT client owner implements.
 */
namespace SapHana.Metadata
{
	/// <summary>Events an MQTT client reports to its owner (acks, subscriptions, messages, connection and log).</summary>
	internal interface IMqttCallbacks
	{
		void Mx(int packetId, int direction, int packetIndex, int reasonCode);
		void Qa(string topic, int qos, int reasonCode);
		void Qb(int logLevel, string message, string logType);
		/// <summary>
		/// aT and ap have the same signature, so only the method name tells the two message events
		/// apart.
		/// </summary>
		void aT(int packetId, string topic, int qos, byte[] payload, bool duplicate, bool retained);
		void ap(int packetId, string topic, int qos, byte[] payload, bool duplicate, bool retained);
		void cZ(string message, int reasonCode, string reasonName);
		void dM();
		/// <summary>
		/// wT and ww also have the same signature (code, description), so the name alone picks one.
		/// </summary>
		void wT(int code, string description);
		void wf(string topic, int reasonCode);
		void wp(int reasonCode, string reasonName);
		void ww(int code, string description);
	}
}
