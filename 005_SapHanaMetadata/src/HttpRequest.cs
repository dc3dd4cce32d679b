/*
 * Sends a single request for a sign-on provider and turns the answer into listener calls and a
 * cookie table. Callers add form fields or set a body text, optionally set a listener, then call
 * SendRequest. The platform client is created on the first send and reused until Reset disposes
 * it. Form fields also pile up across sends until Reset. Each send builds its headers fresh from
 * the settings, and the status and headers reach the listener before any body bytes do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SapHana.Metadata
{
	/// <summary>
	/// One request of a sign-on provider, sent with the platform's HTTP client as its
	/// RequestSettings say. The body is either form fields (AddFormPart) or a text given with
	/// SetSourceUrl. SendRequest sends it and hands the answer to the listener (headers to
	/// OnHeader, cookies to ReportHeaders and GetCookies, the body to WriteChunk). An error status
	/// throws an EvaluationException carrying the code and message found at the error paths of
	/// the settings (unless errors were not to be thrown). Reset lets go of the client.
	/// </summary>
	internal sealed class HttpRequest
	{
		private readonly RequestSettings settings;
		/// <summary>
		/// When false, error statuses are not thrown, and their body goes to the listener like any
		/// other answer.
		/// </summary>
		private readonly bool throwOnError;
		/// <summary>
		/// Kept in the order added, with duplicates allowed; when any exist they replace the body
		/// text on the next send.
		/// </summary>
		private readonly List<KeyValuePair<string, string>> formParts = new List<KeyValuePair<string, string>>();
		private string body;
		private HttpClientBase listener;
		/// <summary>
		/// Replaced with a new table on every answer, so it holds only the cookies of the last
		/// response.
		/// </summary>
		private AttributeTable cookies;
		private HttpClient client;

		/// <summary>
		/// This form throws on any status of 400 or higher.
		/// </summary>
		public HttpRequest(RequestSettings settings) : this(settings, true)
		{
		}

		public HttpRequest(RequestSettings settings, bool throwOnError)
		{
			this.settings = settings;
			this.throwOnError = throwOnError;
		}

		internal RequestSettings Settings
		{
			get { return settings; }
		}

		internal void SetListener(HttpClientBase value)
		{
			listener = value;
		}

		public void AddFormPart(string name, string value)
		{
			formParts.Add(new KeyValuePair<string, string>(name ?? "", value ?? ""));
		}

		/// <summary>Sets the text sent as the request body.</summary>
		public void SetSourceUrl(string text)
		{
			body = text;
		}

		/// <summary>The cookies the last answer set, by name; null before a request is sent.</summary>
		public AttributeTable GetCookies()
		{
			return cookies;
		}

		public void Reset()
		{
			if (client != null)
			{
				client.Dispose();
				client = null;
			}
			// Clearing the form parts and body means the next send carries no content unless new
			// content is given; the cookie table is left as it was.
			formParts.Clear();
			body = null;
			listener = null;
		}

		private HttpClient CreateClient()
		{
			SocketsHttpHandler handler = new SocketsHttpHandler();
			handler.AllowAutoRedirect = settings.FollowRedirects != 0;
			// The handler keeps no cookies itself: outgoing cookies come only from
			// settings.Cookies, and incoming ones are parsed by TakeCookie.
			handler.UseCookies = false;
			// The body handed to WriteChunk and to the log is therefore already decompressed.
			handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			DataConnection connection = settings.Connection;
			string proxyServer = connection == null ? null : connection.GetConnectionProperty("ProxyServer");
			if (!string.IsNullOrEmpty(proxyServer))
			{
				string port = connection.GetConnectionProperty("ProxyPort");
				// For example, server "host" with port "8080" gives "host:8080"; an empty port
				// leaves the server text as it is.
				WebProxy proxy = new WebProxy(proxyServer + (string.IsNullOrEmpty(port) ? "" : ":" + port));
				string proxyUser = connection.GetConnectionProperty("ProxyUser");
				if (!string.IsNullOrEmpty(proxyUser))
				{
					proxy.Credentials = new NetworkCredential(proxyUser, connection.GetConnectionProperty("ProxyPassword"));
				}
				handler.Proxy = proxy;
				handler.UseProxy = true;
			}
			if (settings.AuthScheme.Equals("Negotiate", StringComparison.OrdinalIgnoreCase) || settings.AuthScheme.Equals("NTLM", StringComparison.OrdinalIgnoreCase))
			{
				// Negotiate and NTLM authenticate as the account the process runs under.
				handler.Credentials = CredentialCache.DefaultNetworkCredentials;
				handler.PreAuthenticate = StringUtil.St(settings.Setting("PreAuthenticate"), false);
			}
			X509Certificate2 certificate = LoadClientCertificate();
			if (certificate != null)
			{
				handler.SslOptions.ClientCertificates = new X509CertificateCollection { certificate };
			}
			HttpClient result = new HttpClient(handler);
			// Without a connection the timeout is 60 seconds; otherwise it is the im() value in
			// seconds, raised to at least 1.
			result.Timeout = TimeSpan.FromSeconds(connection == null ? 60 : Math.Max(1, connection.im()));
			return result;
		}

		/// <summary>The client certificate: a PFX file, PFX data in Base64, or the first one in a store matching the subject.</summary>
		private X509Certificate2 LoadClientCertificate()
		{
			string certificate = settings.ClientCertificate;
			if (string.IsNullOrEmpty(certificate))
			{
				return null;
			}
			string password = settings.ClientCertificatePassword;
			string type = settings.ClientCertificateType.ToUpperInvariant();
			// The setting is tried in this order: as an existing file path, then as Base64 data
			// when the type mentions BLOB or PFX, and otherwise as the name of a store.
			if (File.Exists(certificate))
			{
				return X509CertificateLoader.LoadPkcs12FromFile(certificate, password);
			}
			if (type.Contains("BLOB") || type.Contains("PFX"))
			{
				return X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(certificate), password);
			}
			using (X509Store store = new X509Store(certificate, type.Contains("MACHINE") ? StoreLocation.LocalMachine : StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadOnly);
				string subject = settings.ClientCertificateSubject;
				foreach (X509Certificate2 candidate in store.Certificates)
				{
					// A subject of "*" takes the first certificate in the store; any other subject
					// must appear within the certificate subject, ignoring case.
					if (subject == "*" || candidate.Subject.Contains(subject, StringComparison.OrdinalIgnoreCase))
					{
						return candidate;
					}
				}
			}
			throw new EvaluationException("HTTP", "The client certificate '" + settings.ClientCertificateSubject + "' was not found in store " + certificate + ".");
		}

		public void SendRequest(string method)
		{
			if (client == null)
			{
				client = CreateClient();
			}
			// The method is upper-cased, and a null or empty method becomes GET.
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method.ToUpperInvariant()), settings.Url);
			if (!string.IsNullOrEmpty(settings.Authorization))
			{
				message.Headers.TryAddWithoutValidation("Authorization", settings.Authorization);
			}
			if (settings.Accept.Length > 0)
			{
				message.Headers.TryAddWithoutValidation("Accept", settings.Accept);
			}
			if (settings.UserAgent.Length > 0)
			{
				message.Headers.TryAddWithoutValidation("User-Agent", settings.UserAgent);
			}
			StringBuilder cookieHeader = new StringBuilder();
			foreach (System.Collections.DictionaryEntry cookie in settings.Cookies)
			{
				// For example, cookies a=1 and b=2 give "a=1; b=2".
				cookieHeader.Append(cookieHeader.Length > 0 ? "; " : "").Append(cookie.Key).Append('=').Append(cookie.Value);
			}
			if (cookieHeader.Length > 0)
			{
				message.Headers.TryAddWithoutValidation("Cookie", cookieHeader.ToString());
			}
			string requestBody = body;
			if (formParts.Count > 0)
			{
				// Fields are URL-encoded and joined with '&', for example "a=1&b=2".
				FormUrlEncodedContent form = new FormUrlEncodedContent(formParts);
				requestBody = form.ReadAsStringAsync().GetAwaiter().GetResult();
			}
			if (requestBody != null)
			{
				message.Content = new StringContent(requestBody, Encoding.UTF8);
				// StringContent adds its own Content-Type with a charset; removing it leaves only
				// the settings' type, or the form default.
				message.Content.Headers.Remove("Content-Type");
				message.Content.Headers.TryAddWithoutValidation("Content-Type", settings.ContentType.Length > 0 ? settings.ContentType : "application/x-www-form-urlencoded");
			}
			if (settings.LogRequests)
			{
				Log("HTTP request: " + message.Method + " " + settings.Url + (requestBody == null ? "" : "\r\n" + Mask(requestBody, settings.Cm())));
			}
			HttpResponseMessage response;
			try
			{
				response = client.Send(message);
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is IOException)
			{
				throw new EvaluationException("HTTP", "The request to " + settings.Url + " failed: " + e.Message, e);
			}
			using (response)
			{
				// The table is created before the headers are read, so each Set-Cookie value lands
				// in this answer's table.
				cookies = new AttributeTable();
				if (listener != null)
				{
					listener.ReportStatus((int)response.StatusCode, response.ReasonPhrase ?? "");
				}
				foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
				{
					foreach (string value in header.Value)
					{
						if (listener != null)
						{
							listener.OnHeader(header.Key, value);
						}
						if (header.Key.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase))
						{
							TakeCookie(value);
						}
					}
				}
				// The whole body is read into memory first so that it can be logged and used in an
				// error message.
				byte[] answer = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				if (settings.LogResponses)
				{
					Log("HTTP response: " + (int)response.StatusCode + " " + response.ReasonPhrase + "\r\n" + Mask(Encoding.UTF8.GetString(answer), settings.CU()));
				}
				if (throwOnError && (int)response.StatusCode >= 400)
				{
					// Thrown after the status and headers were already reported, but before
					// WriteChunk, so the listener never receives an error body.
					throw CreateError((int)response.StatusCode, response.ReasonPhrase, Encoding.UTF8.GetString(answer));
				}
				if (listener != null && answer.Length > 0)
				{
					// The whole answer goes out in a single call, with 1 as the first argument.
					listener.WriteChunk(1, answer, 0, answer.Length);
				}
			}
		}

		private void TakeCookie(string header)
		{
			Cookie cookie = Cookie.O(header);
			if (cookie == null)
			{
				// A header that Cookie.O turns into null is skipped.
				return;
			}
			cookies.F(cookie.e(), cookie.G());
			if (listener != null)
			{
				listener.ReportHeaders(cookie.e(), cookie.G(), cookie.s(), cookie.W(), cookie.D(), cookie.K());
			}
		}

		/// <summary>An error with the code and message read from a JSON answer, or the status line.</summary>
		private EvaluationException CreateError(int status, string reason, string answer)
		{
			string code = ReadJson(answer, "errorcodepath");
			string message = ReadJson(answer, "errormessagepath");
			if (string.IsNullOrEmpty(message))
			{
				// For example, "HTTP 404 Not Found: {...}"; the body is appended only when it is
				// non-empty and shorter than 1024 characters.
				message = "HTTP " + status + " " + reason + (answer.Length > 0 && answer.Length < 1024 ? ": " + answer : "");
			}
			// With code "invalid_grant" and message "bad", the result is ("invalid_grant",
			// "invalid_grant: bad"); without a code the first argument is "HTTP".
			return new EvaluationException(string.IsNullOrEmpty(code) ? "HTTP" : code, string.IsNullOrEmpty(code) ? message : code + ": " + message);
		}

		private string ReadJson(string answer, string pathName)
		{
			string[] paths;
			// A path name missing from ErrorPaths, or mapped to null, yields null.
			if (!settings.ErrorPaths.TryGetValue(pathName, out paths) || paths == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(answer))
				{
					foreach (string path in paths)
					{
						JsonElement element = document.RootElement;
						bool found = true;
						// Each path is split on '/', dropping empty parts and skipping "json"
						// parts, so "/json/error/code" reads root.error.code. The first path that
						// resolves wins.
						foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
						{
							if (part == "json")
							{
								continue;
							}
							if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(part, out element))
							{
								found = false;
								break;
							}
						}
						if (found)
						{
							// A string value is returned unquoted; any other kind comes back as
							// raw JSON text.
							return element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
						}
					}
				}
			}
			catch (JsonException)
			{
			}
			return null;
		}

		/// <summary>The text with the values of the given names (JSON members or form fields) masked.</summary>
		private static string Mask(string text, ItemList3<string> names)
		{
			foreach (string name in names)
			{
				string escaped = Regex.Escape(name);
				// For example, "password": "x" becomes "password": "****".
				text = Regex.Replace(text, "(\"" + escaped + "\"\\s*:\\s*\")[^\"]*(\")", "$1****$2");
				// For example, "a=1&password=x" becomes "a=1&password=****"; the name must stand
				// at the start or right after '&'.
				text = Regex.Replace(text, "((^|&)" + escaped + "=)[^&]*", "$1****");
			}
			return text;
		}

		private void Log(string message)
		{
			// Without a connection, nothing is logged.
			if (settings.Connection != null)
			{
				settings.Connection.jk(message, 3);
			}
		}
	}
}
