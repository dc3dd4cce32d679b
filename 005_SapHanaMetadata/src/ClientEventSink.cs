namespace SapHana.Metadata
{
	/// <summary>
	/// The owner of an HTTP client that wants its events overrides these: SE error, jE connected,
	/// SV connection status, Ta start of transfer, aQ transfer progress, lZ end of transfer, jd
	/// transfer error, Sh header, Mj status line, MY log line, N cookie, SZ redirect (accept[0]
	/// may be cleared), Tb TLS status, x server certificate (accept[0] may be set). An event no
	/// override handles has no effect.
	/// </summary>
	internal abstract class ClientEventSink
	{
		public virtual void SE(int code, string description)
		{
		}

		public virtual void jE(string host, int port, string description)
		{
		}

		public virtual void SV(int code, string description)
		{
		}

		public virtual void Ta(int direction)
		{
		}

		public virtual void aQ(int direction, long bytes, int percent, byte[] data)
		{
		}

		public virtual void lZ(int direction)
		{
		}

		public virtual void jd(int code, string description)
		{
		}

		public virtual void Sh(string name, string value)
		{
		}

		public virtual void Mj(string version, int code, string description)
		{
		}

		public virtual void MY(int level, string message, string category)
		{
		}

		public virtual void N(string name, string value, string expires, string domain, string path, bool secure)
		{
		}

		public virtual void SZ(string location, bool[] accept)
		{
		}

		public virtual void Tb(string message)
		{
		}

		public virtual void x(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
		}
	}
}
