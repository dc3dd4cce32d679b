using System;
using System.Buffers;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A Kerberos exchange done by the platform's Kerberos support: t sets the service principal,
	/// v the server host, G and P the user and password (when no keytab J or credential cache D
	/// is set), F the realm, y the KDC port, J(bool) whether the KDC is reached over TCP. rr makes
	/// the token and K gives it, Base64 encoded after R(true). The other Kerberos settings are kept
	/// under their names (lr). A keytab or cache file is handed to the platform's Kerberos through
	/// its KRB5_CLIENT_KTNAME and KRB5CCNAME variables.
	/// </summary>
	internal class KerberosAuth : IDisposable
	{
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private string spn = "";
		private string host = "";
		private string user = "";
		private string password = "";
		private string keytab = "";
		private string cache = "";
		private string realm = "";
		private string serviceName = "";
		private int kdcPort = 88;
		private int option;
		private bool useTcp;
		private bool autoRefresh;
		private int maxRetries = 1;
		private bool base64Output;
		private byte[] token = new byte[0];
		protected NegotiateAuthentication context;

		public KerberosAuth(ClientEventSink sink, object context, HttpRequestClient client)
		{
		}

		public void t(string value)
		{
			spn = value ?? "";
		}

		public void v(string value)
		{
			host = value ?? "";
		}

		public void G(string value)
		{
			user = value ?? "";
		}

		public void P(string value)
		{
			password = value ?? "";
		}

		public string J()
		{
			return keytab;
		}

		public void u(string value)
		{
			keytab = value ?? "";
		}

		public string D()
		{
			return cache;
		}

		public void A(string value)
		{
			cache = value ?? "";
		}

		public string O()
		{
			return serviceName;
		}

		public void s(string value)
		{
			serviceName = value ?? "";
		}

		public int A()
		{
			return option;
		}

		public void q(int value)
		{
			option = value;
		}

		public string t()
		{
			return realm;
		}

		public void F(string value)
		{
			realm = value ?? "";
		}

		public int s()
		{
			return kdcPort;
		}

		public void y(int value)
		{
			kdcPort = value;
		}

		public bool G()
		{
			return useTcp;
		}

		public void J(bool value)
		{
			useTcp = value;
		}

		public bool z()
		{
			return autoRefresh;
		}

		public void C(bool value)
		{
			autoRefresh = value;
		}

		public int rH()
		{
			return maxRetries;
		}

		public void z(int value)
		{
			maxRetries = value;
		}

		public void R(bool value)
		{
			base64Output = value;
		}

		/// <summary>Reads ("Name") or sets ("Name=Value") a Kerberos setting.</summary>
		public virtual string lr(string setting)
		{
			int equals = (setting ?? "").IndexOf('=');
			if (equals < 0)
			{
				string value;
				return settings.TryGetValue(setting ?? "", out value) ? value : "";
			}
			settings[setting.Substring(0, equals).Trim()] = setting.Substring(equals + 1);
			return "";
		}

		public string lr(ArgumentReader setting)
		{
			if (setting.L("KerberosKeytabFile"))
			{
				if (setting.J())
				{
					return keytab;
				}
				keytab = setting.G();
				return "";
			}
			return setting.J() ? lr(setting.GetName()) : lr(setting.GetName() + "=" + setting.G());
		}

		/// <summary>Makes the token for the service.</summary>
		public void rr()
		{
			if (keytab.Length > 0)
			{
				Environment.SetEnvironmentVariable("KRB5_CLIENT_KTNAME", keytab);
			}
			if (cache.Length > 0)
			{
				Environment.SetEnvironmentVariable("KRB5CCNAME", cache);
			}
			R();
			NegotiateAuthenticationClientOptions options = new NegotiateAuthenticationClientOptions();
			options.Package = "Kerberos";
			options.TargetName = spn.Length > 0 ? spn : "HTTP/" + host;
			if (user.Length > 0 && keytab.Length == 0 && cache.Length == 0)
			{
				string name = realm.Length > 0 && user.IndexOf('@') < 0 ? user + "@" + realm : user;
				options.Credential = new NetworkCredential(name, password);
			}
			else
			{
				options.Credential = CredentialCache.DefaultNetworkCredentials;
			}
			context = new NegotiateAuthentication(options);
			NegotiateAuthenticationStatusCode status;
			byte[] result = context.GetOutgoingBlob(ReadOnlySpan<byte>.Empty, out status);
			if (result == null)
			{
				throw new ArchiveException(161, "Cannot create the Kerberos token for " + options.TargetName + ": " + status + ".");
			}
			token = result;
		}

		public byte[] K()
		{
			return base64Output ? Encoding.ASCII.GetBytes(Convert.ToBase64String(token)) : (byte[])token.Clone();
		}

		/// <summary>Takes the server's reply token (mutual authentication).</summary>
		protected void Continue(byte[] reply)
		{
			if (context == null)
			{
				throw new ArchiveException(161, "No Kerberos exchange is under way.");
			}
			NegotiateAuthenticationStatusCode status;
			context.GetOutgoingBlob(reply, out status);
			if (status != NegotiateAuthenticationStatusCode.Completed && status != NegotiateAuthenticationStatusCode.ContinueNeeded)
			{
				throw new ArchiveException(161, "The Kerberos reply was not accepted: " + status + ".");
			}
		}

		/// <summary>Opens data the server protected with the session key.</summary>
		protected byte[] Unwrap(byte[] data)
		{
			if (context == null || !context.IsAuthenticated)
			{
				throw new ArchiveException(161, "The Kerberos exchange is not complete.");
			}
			ArrayBufferWriter<byte> output = new ArrayBufferWriter<byte>();
			bool wasEncrypted;
			NegotiateAuthenticationStatusCode status = context.Unwrap(data, output, out wasEncrypted);
			if (status != NegotiateAuthenticationStatusCode.Completed)
			{
				throw new ArchiveException(161, "Cannot unwrap the data: " + status + ".");
			}
			return output.WrittenSpan.ToArray();
		}

		/// <summary>Ends the current exchange.</summary>
		public void R()
		{
			if (context != null)
			{
				context.Dispose();
				context = null;
			}
		}

		public void Dispose()
		{
			R();
		}
	}
}
