using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The state of a persistent HTTP connection: its settings (pX, "Name=Value" sets), URL (pm),
	/// host (pH) and scheme (pe), authorization (pA) and password (Se), SSL server certificate
	/// (pW from a file, O encoded), event handler (i), connected flag (W/v) and the headers of the
	/// last response (t count, Sv name, Sm value; q clears them). OD clears the request state.
	/// </summary>
	internal class ConnectionHandle2 : ComponentConfig
	{
		private ConnectionHandler handler;
		private string url = "";
		private string host = "";
		private string scheme = "";
		private string authorization = "";
		private string password = "";
		private bool connected;
		private string statusLine = "";
		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		public ConnectionHandle2(ConnectionHandler handler)
		{
			this.handler = handler;
		}

		public string pX(string setting) { return Config(setting); }
		public void pW(string certFile) { LoadServerCertFile(certFile); }
		public void O(int storeType, string encoded, string password, string subject) { SetServerCert(storeType, encoded, password, subject); }
		public void i(ConnectionHandler value) { handler = value; }
		public void pm(string value) { url = value ?? ""; }
		public void pH(string value) { host = value ?? ""; }
		public void pe(string value) { scheme = value ?? ""; }
		public void pA(string value) { authorization = value ?? ""; }
		public void Se(string value) { password = value ?? ""; }

		/// <summary>Sets the connected state; false drops the connection and its response.</summary>
		public void W(bool value)
		{
			connected = value;
			if (!value) q();
		}

		public bool v() { return connected; }

		/// <summary>Whether the connection has a target to talk to (a URL and a host).</summary>
		public bool u() { return url.Length > 0 && host.Length > 0; }

		public string z() { return host; }
		public string Ok() { return scheme.Length > 0 ? scheme + "://" + host : host; }
		public string m() { return statusLine; }

		public int t() { return headers.Count; }
		public string Sv(int index) { return headers[index].Key; }
		public string Sm(int index) { return headers[index].Value; }

		public void q()
		{
			headers.Clear();
			statusLine = "";
		}

		public void OD()
		{
			authorization = "";
			password = "";
		}
	}
}
