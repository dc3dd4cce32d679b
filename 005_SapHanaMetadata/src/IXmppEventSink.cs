/*
 * Every method returns void, so the array parameters (handled, accept, cancel, fileName) are the
 * only way an implementation can hand a value back to the agent, by writing into the array it was
 * given. The event codes and counts are passed through as plain numbers.
 */
namespace SapHana.Metadata
{
	/// <summary>Events an XMPP agent reports to its owner.</summary>
	internal interface IXmppEventSink
	{
		void FireBuddyUpdate(int index);
		void FireStatus(string message, int code, string description);
		void FireConnected(int code, string description);
		void FireDisconnected(int code, string description);
		void FireEnd();
		void FireError(int code, string description);
		void FireMessageIn(string id, string user, string domain, string resource, int messageType, string subject, string thread, string body, string html, string other);
		void FireLog(int direction, string text);
		void FireIq(string xml, string id, string from, string type, bool[] handled);
		void FireSync();
		void FirePresence(string user, string domain, string resource, int status, string text);
		void FireSubscriptionRequest(string user, string domain, bool[] accept);
		/// <summary>
		/// The size and date arrive as given by the agent; fileName as an array lets the owner
		/// replace the name before the transfer starts.
		/// </summary>
		void FireStartTransfer(int direction, string sessionId, string user, string domain, string resource, string[] fileName, string date, long size, bool[] accept);
		void FireTransfer(int direction, string sessionId, string fileName, long transferred, int percentDone, byte[] text, bool[] cancel);
		void FireEndTransfer(int direction, string sessionId, string fileName, bool success);
	}
}
