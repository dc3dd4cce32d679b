using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace SapHana.Metadata
{
	/// <summary>
	/// An HTTP/2 exchange of the HTTP client, carried out by the platform's HTTP/2 support: C opens
	/// the session (the client's own connection, used only to learn that the server speaks h2, is
	/// closed), O(headers, end) starts a request from the header list (pseudo headers included),
	/// O(data, offset, count, end) adds body bytes, and at the end of the stream the request is
	/// sent and the response handed to the client's ProcessEvent (0 header, 1 end of headers, 2
	/// data, 3 end). Ar throws what the exchange failed with, AA closes the session, H drops it.
	/// </summary>
	internal sealed class Http2Session
	{
		private readonly HttpRequestClient client;
		private HttpClient http;
		private HttpRequestMessage request;
		private MemoryStream body;
		private Exception failure;
		private int chunkSize = 16384;
		private int windowSize = 65535;
		private int keepAliveSeconds;
		private string noIndexHeaders = "";

		public Http2Session(HttpRequestClient client)
		{
			this.client = client;
		}

		public bool n()
		{
			return http != null;
		}

		public void C()
		{
			if (http == null)
			{
				SocketsHttpHandler handler = new SocketsHttpHandler();
				handler.InitialHttp2StreamWindowSize = Math.Max(65535, windowSize);
				if (keepAliveSeconds > 0)
				{
					handler.KeepAlivePingDelay = TimeSpan.FromSeconds(keepAliveSeconds);
				}
				handler.AllowAutoRedirect = false;
				handler.UseCookies = false;
				handler.AutomaticDecompression = DecompressionMethods.None;
				http = new HttpClient(handler);
				http.Timeout = TimeSpan.FromSeconds(client.xl() > 0 ? client.xl() : 600);
			}
			if (client.IsConnected())
			{
				client.ConnectIfNeeded(false);
			}
		}

		/// <summary>Nothing is left to read between requests; the responses arrive with the request.</summary>
		public void z()
		{
		}

		public void O(ObjectList headers, bool endStream)
		{
			failure = null;
			request = BuildRequest(headers, HttpVersion.Version20);
			body = new MemoryStream();
			if (endStream)
			{
				Send();
			}
		}

		public void O(byte[] data, int offset, int count, bool endStream)
		{
			if (data != null && count > 0)
			{
				body.Write(data, offset, count);
			}
			if (endStream)
			{
				Send();
			}
		}

		private void Send()
		{
			try
			{
				Exchange(http, request, body, client);
			}
			catch (Exception e)
			{
				failure = e;
			}
			finally
			{
				request = null;
			}
		}

		public void i(byte[] buffer, int size, bool lineMode)
		{
			client.LogDebug("Ignored " + size + " bytes received outside the HTTP/2 session.", "Info");
		}

		public void Ar()
		{
			if (failure != null)
			{
				Exception e = failure;
				failure = null;
				throw e as ArchiveException ?? new ArchiveException(e, 151, "HTTP/2 request failed: " + e.Message);
			}
		}

		public void AA()
		{
			if (http != null)
			{
				http.Dispose();
				http = null;
			}
		}

		public void H()
		{
			request = null;
			body = null;
			failure = null;
			AA();
		}

		public void K()
		{
			H();
		}

		public int G()
		{
			return chunkSize;
		}

		public void D(int value)
		{
			chunkSize = value > 0 ? value : 16384;
		}

		public string D()
		{
			return noIndexHeaders;
		}

		public void q(string value)
		{
			noIndexHeaders = value ?? "";
		}

		public int q()
		{
			return windowSize;
		}

		public void K(int value)
		{
			windowSize = value;
			AA();
		}

		public int O()
		{
			return keepAliveSeconds;
		}

		public void e(int value)
		{
			keepAliveSeconds = value;
			AA();
		}

		/// <summary>Builds a request from a header list of name and value pairs with pseudo headers.</summary>
		internal static HttpRequestMessage BuildRequest(ObjectList headers, Version version)
		{
			string method = "GET", scheme = "https", authority = "", path = "/";
			for (int index = 0; index + 1 < headers.Count; index += 2)
			{
				string name = (string)headers[index];
				string value = (string)headers[index + 1];
				if (name == ":method") method = value;
				else if (name == ":scheme") scheme = value;
				else if (name == ":authority") authority = value;
				else if (name == ":path") path = value;
			}
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method),
				path.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? path : scheme.ToLowerInvariant() + "://" + authority + path);
			message.Version = version;
			message.VersionPolicy = HttpVersionPolicy.RequestVersionExact;
			for (int index = 0; index + 1 < headers.Count; index += 2)
			{
				string name = (string)headers[index];
				if (name.StartsWith(":", StringComparison.Ordinal) || name.Equals("Connection", StringComparison.OrdinalIgnoreCase)
					|| name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase) || name.Equals("Host", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				message.Headers.TryAddWithoutValidation(name, (string)headers[index + 1]);
			}
			return message;
		}

		/// <summary>Sends a request with its body and hands the response to the client as events.</summary>
		internal static void Exchange(HttpClient http, HttpRequestMessage message, MemoryStream body, HttpRequestClient client)
		{
			if (body != null && body.Length > 0)
			{
				message.Content = new ByteArrayContent(body.ToArray());
				foreach (string name in new[] { "Content-Type", "Content-Encoding", "Content-Language", "Content-MD5", "Content-Range", "Content-Disposition" })
				{
					System.Collections.Generic.IEnumerable<string> values;
					if (message.Headers.TryGetValues(name, out values))
					{
						message.Headers.Remove(name);
						message.Content.Headers.TryAddWithoutValidation(name, values);
					}
				}
				message.Headers.Remove("Content-Length");
			}
			else
			{
				message.Headers.Remove("Content-Length");
			}
			using (HttpResponseMessage response = http.Send(message, HttpCompletionOption.ResponseHeadersRead))
			{
				client.ProcessEvent(0, Pair(":status", ((int)response.StatusCode).ToString()));
				foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>> header in response.Headers)
				{
					foreach (string value in header.Value)
					{
						client.ProcessEvent(0, Pair(header.Key.ToLowerInvariant(), value));
					}
				}
				foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>> header in response.Content.Headers)
				{
					foreach (string value in header.Value)
					{
						client.ProcessEvent(0, Pair(header.Key.ToLowerInvariant(), value));
					}
				}
				client.ProcessEvent(1, null);
				using (Stream content = response.Content.ReadAsStream())
				{
					byte[] buffer = new byte[16384];
					int read;
					while ((read = content.Read(buffer, 0, buffer.Length)) > 0)
					{
						byte[] chunk = new byte[read];
						Buffer.BlockCopy(buffer, 0, chunk, 0, read);
						client.ProcessEvent(2, chunk);
					}
				}
				client.ProcessEvent(3, null);
			}
		}

		private static ObjectList Pair(string name, string value)
		{
			ObjectList pair = new ObjectList();
			pair.Add(name);
			pair.Add(value);
			return pair;
		}
	}
}
