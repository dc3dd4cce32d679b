using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;

namespace SapHana.Metadata
{
	/// <summary>
	/// An HTTP/3 exchange of the HTTP client, carried out by the platform's HTTP/3 (QUIC) support:
	/// i opens the session, O builds the header list of a request, uO opens a stream, u(stream,
	/// headers, end) and v(stream, body, close) give its headers and body, s sends it and hands
	/// the response to the client's ProcessEvent. H tells whether the session is open, u(bool) and
	/// J close it, uu drops it. n turns on the logging of each exchange (read back with u()).
	/// </summary>
	internal sealed class Http3Session
	{
		private readonly HttpRequestClient client;
		private HttpClient http;
		private long nextStream;
		private readonly Dictionary<long, HttpRequestMessage> requests = new Dictionary<long, HttpRequestMessage>();
		private readonly Dictionary<long, MemoryStream> bodies = new Dictionary<long, MemoryStream>();
		private bool logExchanges;
		private string remoteAddress = "";

		public Http3Session(HttpRequestClient client)
		{
			this.client = client;
		}

		public void i()
		{
			if (http == null)
			{
				SocketsHttpHandler handler = new SocketsHttpHandler();
				handler.AllowAutoRedirect = false;
				handler.UseCookies = false;
				handler.AutomaticDecompression = DecompressionMethods.None;
				http = new HttpClient(handler);
				http.Timeout = TimeSpan.FromSeconds(client.xl() > 0 ? client.xl() : 600);
			}
			try
			{
				IPAddress[] addresses = Dns.GetHostAddresses(client.GetHost());
				remoteAddress = addresses.Length > 0 ? addresses[0].ToString() : "";
			}
			catch (System.Net.Sockets.SocketException)
			{
				remoteAddress = "";
			}
		}

		public string v()
		{
			return remoteAddress;
		}

		public bool H()
		{
			return http != null;
		}

		public void u(bool graceful)
		{
			J();
		}

		/// <summary>Nothing is left to read between requests; the responses arrive with the request.</summary>
		public void G()
		{
		}

		public ObjectList O(string scheme, string method, string target)
		{
			ObjectList headers = new ObjectList();
			headers.Add(":method");
			headers.Add(method);
			headers.Add(":scheme");
			headers.Add(scheme.ToLowerInvariant());
			headers.Add(":authority");
			headers.Add(client.GetPort() == 443 ? client.GetHost() : client.GetHost() + ":" + client.GetPort());
			headers.Add(":path");
			headers.Add(target);
			foreach (string line in client.BuildRequestHeaders(method, false).Split("\r\n", StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && !line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
				{
					headers.Add(line.Substring(0, colon).Trim());
					headers.Add(line.Substring(colon + 1).Trim());
				}
			}
			return headers;
		}

		public long uO()
		{
			long stream = nextStream;
			nextStream += 4;
			return stream;
		}

		public void u(long stream, ObjectList headers, bool endStream)
		{
			requests[stream] = Http2Session.BuildRequest(headers, HttpVersion.Version30);
			bodies[stream] = new MemoryStream();
			if (logExchanges)
			{
				client.LogTrace("HTTP/3 stream " + stream + ": " + requests[stream].Method + " " + requests[stream].RequestUri, "Info");
			}
			if (endStream)
			{
				s(stream);
			}
		}

		public void v(long stream, ContentStream content, bool close)
		{
			try
			{
				content.CopyTo(bodies[stream]);
			}
			finally
			{
				if (close)
				{
					content.xo();
				}
			}
		}

		/// <summary>Sends the request of the stream and hands the response to the client.</summary>
		public void s(long stream)
		{
			HttpRequestMessage request;
			if (!requests.TryGetValue(stream, out request))
			{
				return;
			}
			requests.Remove(stream);
			MemoryStream body = bodies[stream];
			bodies.Remove(stream);
			try
			{
				Http2Session.Exchange(http, request, body, client);
			}
			catch (Exception e) when (!(e is ArchiveException))
			{
				throw new ArchiveException(e, 151, "HTTP/3 request failed: " + e.Message);
			}
			if (logExchanges)
			{
				client.LogTrace("HTTP/3 stream " + stream + " complete.", "Info");
			}
		}

		public void J()
		{
			if (http != null)
			{
				http.Dispose();
				http = null;
			}
		}

		public void uu()
		{
			requests.Clear();
			bodies.Clear();
			J();
		}

		public void uf()
		{
			uu();
		}

		public bool u()
		{
			return logExchanges;
		}

		public void n(bool value)
		{
			logExchanges = value;
		}

		/// <summary>
		/// The negotiated TLS details are kept inside the platform's QUIC connection and are not
		/// reported, so these settings read as empty.
		/// </summary>
		public string O(ArgumentReader setting)
		{
			return "";
		}
	}
}
