using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// The firewall (proxy) a connection goes through: type (W/K: 0 none, 1 tunnel, 3 SOCKS, 7
	/// HTTP...), host (y/L), port (O/e), user (P/O()), password (q/C), auto-detection (i/B), use flag
	/// (J), user agent and request target for the tunnel request, and whether a tunnel request is in
	/// progress (t()).
	/// </summary>
	internal sealed class TcpConnection : ICloneable
	{
		private int type;
		private string host = "";
		private int port;
		private string user = "";
		private string password = "";
		private bool autoDetect;
		private bool enabled = true;
		private string userAgent = "";
		private string requestTarget = "";
		private bool negotiating;

		public void W(int value) { type = value; }
		public int K() { return type; }
		public void y(string value) { host = value ?? ""; }
		public string L() { return host; }
		public void O(int value) { port = value; }
		public int e() { return port; }
		public void P(string value) { user = value ?? ""; }
		public string O() { return user; }
		public void q(string value) { password = value ?? ""; }
		public string C() { return password; }
		public void i(bool value) { autoDetect = value; }
		public bool B() { return autoDetect; }
		public void J(bool value) { enabled = value; }
		public void t(string value) { userAgent = value ?? ""; }
		public void X(string value) { requestTarget = value ?? ""; }
		public bool t() { return negotiating; }

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
