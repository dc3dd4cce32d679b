namespace SapHana.Metadata
{
	/// <summary>Events of the TCP client component (connection, data, SSL and error reports).</summary>
	internal interface ITcpClientEvents
	{
		void OnConnected(int code, string description);
		void OnConnectionStatus(string eventName, int code, string description);
		void DispatchData(byte[] data, bool endOfLine);
		void OnDisconnected(int code, string description);
		void OnError(int code, string description);
		void OnReady();
		void OnServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept);
		void OnSslStatus(string message);
	}
}
