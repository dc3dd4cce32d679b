namespace SapHana.Metadata
{
	/// <summary>Events of the TLS engine TlsClientEngine: bytes to put on the wire, decrypted data, certificate check and state.</summary>
	internal interface ITlsClientEvents
	{
		void OnSshPayload(byte[] data, int offset, int count);
		void OnDataReceived(byte[] data, int offset, int count);
		void OnServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept);
		void OnEstablished();
		void OnSslStatusChanged(string message);
		void OnSslError(int code, string description);
		void OnClosed();
	}
}
