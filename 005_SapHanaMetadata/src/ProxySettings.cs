using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace SapHana.Metadata
{
	/// <summary>
	/// The proxy of the HTTP client: server (J), port (i), user (uO/m), password (H/u), the
	/// authentication scheme (u/q: 0 Basic, 1 Digest, 2 given authorization, 3 none, 4 NTLM,
	/// 5 Negotiate, 6 any), a given Proxy-Authorization value (v/B, otherwise the computed cup),
	/// the TLS use (G/v: 0 automatic, 1 TLS to the proxy, 2 plain, 3 tunnel) and the Kerberos SPN
	/// (uf/H). The static members read the platform's proxy settings and exception lists.
	/// </summary>
	internal sealed class ProxySettings
	{
		private string server = "";
		private int port = 80;
		private string user = "";
		private string password = "";
		private int authScheme;
		private string authorization = "";
		private int sslMode;
		private string spn = "";
		private bool inUse = true;

		/// <summary>The Proxy-Authorization value worked out for the current request.</summary>
		public string cup = "";

		public string J()
		{
			return server;
		}

		public void J(string value)
		{
			server = value ?? "";
		}

		public int i()
		{
			return port;
		}

		public void W(int value)
		{
			port = value;
		}

		public string uO()
		{
			return user;
		}

		public void m(string value)
		{
			user = value ?? "";
		}

		public string H()
		{
			return password;
		}

		public void u(string value)
		{
			password = value ?? "";
		}

		public int u()
		{
			return authScheme;
		}

		public void q(int value)
		{
			authScheme = value;
		}

		/// <summary>The name of the authentication scheme.</summary>
		public string O()
		{
			switch (authScheme)
			{
				case 0: return "Basic";
				case 1: return "Digest";
				case 2: return "Proprietary";
				case 3: return "None";
				case 4: return "NTLM";
				case 5: return "Negotiate";
				default: return "Any";
			}
		}

		public string v()
		{
			return authorization.Length > 0 ? authorization : cup;
		}

		public void B(string value)
		{
			authorization = value ?? "";
		}

		public int G()
		{
			return sslMode;
		}

		public void v(int value)
		{
			sslMode = value;
		}

		/// <summary>How the proxy is used for a request: automatic means a tunnel for TLS, plain otherwise.</summary>
		public int i(bool secure)
		{
			return sslMode == 0 ? (secure ? 3 : 2) : sslMode;
		}

		public string uf()
		{
			return spn;
		}

		public void H(string value)
		{
			spn = value ?? "";
		}

		/// <summary>Whether the proxy applies to the current host.</summary>
		public void e(bool value)
		{
			inUse = value;
		}

		/// <summary>Whether the proxy is to be found from the platform's settings: none is set and one is configured there.</summary>
		public bool uu()
		{
			return inUse && server.Length == 0 && Si(PlatformProxies());
		}

		/// <summary>Whether a proxy list is given.</summary>
		public static bool Si(string proxies)
		{
			return !string.IsNullOrEmpty(Sq(proxies));
		}

		/// <summary>The proxy list: the one given, otherwise the platform's ("http=host:port;https=host:port").</summary>
		public static string Sq(string proxies)
		{
			return string.IsNullOrEmpty(proxies) ? PlatformProxies() : proxies;
		}

		private static string PlatformProxies()
		{
			string result = "";
			foreach (string scheme in new[] { "http", "https" })
			{
				string value = Environment.GetEnvironmentVariable(scheme + "_proxy") ?? Environment.GetEnvironmentVariable(scheme.ToUpperInvariant() + "_PROXY");
				Uri uri;
				if (!string.IsNullOrEmpty(value) && Uri.TryCreate(value.Contains("://") ? value : "http://" + value, UriKind.Absolute, out uri))
				{
					result += (result.Length > 0 ? ";" : "") + scheme + "=" + uri.Host + ":" + uri.Port;
				}
			}
			return result;
		}

		/// <summary>
		/// The proxy the platform picks for a URL, as "PROXY host:port" ("" for a direct
		/// connection); the steps taken are written to log.
		/// </summary>
		public static string i(string url, TextBuffer log)
		{
			Uri target;
			if (!Uri.TryCreate(url, UriKind.Absolute, out target))
			{
				log.H("Proxy lookup skipped: " + url + " is not an absolute URL.\r\n");
				return "";
			}
			IWebProxy platform = HttpClient.DefaultProxy;
			Uri proxy = platform.IsBypassed(target) ? null : platform.GetProxy(target);
			if (proxy == null || proxy == target)
			{
				log.H("No proxy found for " + url + ".\r\n");
				return "";
			}
			log.H("Proxy for " + url + ": " + proxy.Host + ":" + proxy.Port + ".\r\n");
			return (proxy.Scheme == Uri.UriSchemeHttps ? "https://" : "PROXY ") + proxy.Host + ":" + proxy.Port;
		}

		/// <summary>Whether the platform's settings send this host past the proxy.</summary>
		public static bool i(string host, int port, string scheme)
		{
			Uri target;
			if (!Uri.TryCreate(scheme.ToLowerInvariant() + "://" + host + ":" + port + "/", UriKind.Absolute, out target))
			{
				return false;
			}
			return HttpClient.DefaultProxy.IsBypassed(target);
		}

		/// <summary>
		/// Whether the host is local or in the exception list (entries separated by ';' or ',',
		/// '*' as wildcard, "&lt;local&gt;" for names without a dot).
		/// </summary>
		public static bool i(string exceptions, string host, int port, string scheme)
		{
			if (string.IsNullOrEmpty(host))
			{
				return false;
			}
			if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host == "127.0.0.1" || host == "::1" || host == "[::1]")
			{
				return true;
			}
			foreach (string entry in (exceptions ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				if (entry.Equals("<local>", StringComparison.OrdinalIgnoreCase))
				{
					if (host.IndexOf('.') < 0)
					{
						return true;
					}
					continue;
				}
				string pattern = "^" + Regex.Escape(entry).Replace("\\*", ".*") + "$";
				if (Regex.IsMatch(host, pattern, RegexOptions.IgnoreCase) || Regex.IsMatch(host + ":" + port, pattern, RegexOptions.IgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
