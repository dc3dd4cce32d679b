namespace SapHana.Metadata
{
	/// <summary>Events of the SSH client xCj: connection, host key check, banner, status and channel traffic.</summary>
	internal interface ISshClientEvents
	{
		void OnConnected(int code, string description);
		void OnConnectionStatus(string eventName, int code, string description);
		void OnDisconnected(int code, string description);
		void OnSocketError(int code, string description);
		void OnBanner(string banner);
		void OnFingerprintCheck(byte[] hostKey, string keyFingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept);
		void OnChannelOpened(string channel);
		void OnChannelData(string channel, byte[] data);
		void OnChannelEof(string channel);
		void OnChannelClosed(string channel);
		void OnSslStatus(string message);
	}
}
