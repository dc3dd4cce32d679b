using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// How an HttpRequest of a sign-on provider is sent: the URL (sV), the Authorization value
	/// (cs, null for none), the content type (ci), the accepted type (B), the authentication scheme
	/// (cG: "None", "Basic", "Negotiate" or "NTLM"), the user agent (sN), extra settings (cX,
	/// "Name=Value"), whether redirects are followed (Gf: 0 no, 1 yes), cookies to send (K), the
	/// client certificate (jX file or Base64 data, ju its store type, jO its subject, jB its
	/// password) and where a JSON error answer keeps its code and message (Vt:
	/// "errorcodepath" and "errormessagepath"). VG and Vs log the requests and the answers to the
	/// connection, with the values of the names in Cm (requests) and CU (answers) masked.
	/// </summary>
	internal sealed class RequestSettings
	{
		private readonly DataConnection connection;
		private readonly ItemList3<string> maskedRequestNames = new ItemList3<string>();
		private readonly ItemList3<string> maskedResponseNames = new ItemList3<string>();
		private readonly List<string> settings = new List<string>();
		private readonly AttributeTable cookies = new AttributeTable();

		internal string Url = "";
		internal string Authorization;
		internal string ContentType = "";
		internal string Accept = "";
		internal string AuthScheme = "None";
		internal string UserAgent = "";
		internal int FollowRedirects;
		internal bool LogRequests;
		internal bool LogResponses;
		internal IndexMap<string, string[]> ErrorPaths = new IndexMap<string, string[]>();
		internal string ClientCertificate = "";
		internal string ClientCertificateType = "";
		internal string ClientCertificateSubject = "";
		internal string ClientCertificatePassword = "";

		public RequestSettings(DataConnection connection, bool followRedirects)
		{
			this.connection = connection;
			FollowRedirects = followRedirects ? 1 : 0;
		}

		internal DataConnection Connection
		{
			get { return connection; }
		}

		internal AttributeTable Cookies
		{
			get { return cookies; }
		}

		internal IEnumerable<string> Settings
		{
			get { return settings; }
		}

		public void sV(string url)
		{
			Url = url ?? "";
		}

		public void cs(string authorization)
		{
			Authorization = authorization;
		}

		public void ci(string contentType)
		{
			ContentType = contentType ?? "";
		}

		public void B(string accept)
		{
			Accept = accept ?? "";
		}

		public void cG(string scheme)
		{
			AuthScheme = string.IsNullOrEmpty(scheme) ? "None" : scheme;
		}

		public void sN(string userAgent)
		{
			UserAgent = userAgent ?? "";
		}

		public void cX(string setting)
		{
			if (!string.IsNullOrEmpty(setting))
			{
				settings.Add(setting);
			}
		}

		/// <summary>The value of an extra setting, "" when it was not given.</summary>
		internal string Setting(string name)
		{
			string value = "";
			foreach (string setting in settings)
			{
				int equals = setting.IndexOf('=');
				if (equals > 0 && setting.Substring(0, equals).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					value = setting.Substring(equals + 1);
				}
			}
			return value;
		}

		public void Gf(int mode)
		{
			FollowRedirects = mode;
		}

		public void VG(bool value)
		{
			LogRequests = value;
		}

		public void Vs(bool value)
		{
			LogResponses = value;
		}

		public ItemList3<string> Cm()
		{
			return maskedRequestNames;
		}

		public ItemList3<string> CU()
		{
			return maskedResponseNames;
		}

		public void Vt(IndexMap<string, string[]> paths)
		{
			ErrorPaths = paths ?? new IndexMap<string, string[]>();
		}

		public void K(string name, string value)
		{
			if (!string.IsNullOrEmpty(name))
			{
				cookies.F(name, value ?? "");
			}
		}

		public void jX(string certificate)
		{
			ClientCertificate = certificate ?? "";
		}

		public void ju(string type)
		{
			ClientCertificateType = type ?? "";
		}

		public void jO(string subject)
		{
			ClientCertificateSubject = subject ?? "";
		}

		public void jB(string password)
		{
			ClientCertificatePassword = password ?? "";
		}
	}
}
