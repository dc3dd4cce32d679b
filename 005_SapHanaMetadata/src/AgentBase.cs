using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A connection that moves content: what is sent comes from the upload stream cfh or the
	/// attached file cfi (kM is their length), what is received goes to the local file
	/// M (opened with uO, written with C, closed with kS) or to the stream set with
	/// SetReceiveStream. cfm counts the bytes sent, cfn holds the expected size of each direction
	/// (0 send, 1 receive). u(...) works out NTLM and Negotiate tokens with the platform's
	/// security support, CompleteKerberosAuth the last step of SASL GSSAPI. LastStanza keeps the
	/// last response a protocol handler read.
	/// </summary>
	internal abstract class AgentBase : ConnectionBase
	{
		protected internal string M = "";
		protected internal string LastStanza = "";
		protected internal ContentStream cfh;
		protected internal string cfi = "";
		protected internal long cfm;
		protected internal TransferCount[] cfn = { new TransferCount(), new TransferCount() };
		protected internal int authMode;
		protected internal string cfz = "";
		protected internal string cij = "";

		/// <summary>A proxy list ("http=host:port;https=host:port"); empty means the platform's.</summary>
		protected internal string Rf = "";

		protected internal ContentStream downloadStream;
		private Stream localFile;
		private bool useInternalSecurity;
		private string proxyExceptions = "";
		private NegotiateAuthentication securityContext;
		private string securityLog = "";

		protected AgentBase(object owner, object context) : base(owner, context)
		{
		}

		/// <summary>The expected size of one direction of a transfer (i) and the percentage done.</summary>
		internal sealed class TransferCount
		{
			internal long i;

			public int m(long done)
			{
				return i > 0 ? (int)Math.Min(100L, done * 100L / i) : 0;
			}
		}

		/// <summary>
		/// Header lines as sent: each line ends in CRLF, bare LF line ends are turned into CRLF.
		/// </summary>
		public static string G(string headers)
		{
			if (string.IsNullOrEmpty(headers))
			{
				return "";
			}
			string text = headers.Replace("\r\n", "\n").Replace("\n", "\r\n");
			return text.EndsWith("\r\n", StringComparison.Ordinal) ? text : text + "\r\n";
		}

		public virtual void ResetLocalFile(string path)
		{
			M = path ?? "";
		}

		public virtual string GetLocalFile()
		{
			return M;
		}

		public virtual void SetReceiveStream(ContentStream stream)
		{
			downloadStream = stream;
		}

		/// <summary>Whether received content goes to a file or stream rather than to memory.</summary>
		public bool kj()
		{
			return M.Length > 0 || downloadStream != null;
		}

		public void v(ContentStream stream)
		{
			cfh = stream;
		}

		/// <summary>Sets the file whose content is sent.</summary>
		public void u(string path)
		{
			cfi = path ?? "";
		}

		/// <summary>The length of the content sent from the upload stream or the attached file.</summary>
		public new long kM()
		{
			if (cfh != null)
			{
				try
				{
					return cfh.Length;
				}
				catch (NotSupportedException)
				{
					return cfh.xI();
				}
			}
			if (cfi.Length > 0 && File.Exists(cfi))
			{
				return new System.IO.FileInfo(cfi).Length;
			}
			return 0;
		}

		/// <summary>Opens the local file for the received content, writing from offset on.</summary>
		public void uO(long offset)
		{
			kS();
			try
			{
				FileStream file = new FileStream(M, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.Read);
				if (offset > 0)
				{
					file.SetLength(Math.Min(offset, file.Length));
					file.Seek(offset, SeekOrigin.Begin);
				}
				localFile = file;
			}
			catch (IOException e)
			{
				throw new ArchiveException(e, 118, "Cannot open local file " + M + ": " + e.Message);
			}
		}

		/// <summary>Writes received content to the download stream or the local file.</summary>
		public void C(byte[] data, int offset, int count, byte[] unused)
		{
			if (downloadStream != null)
			{
				downloadStream.Write(data, offset, count);
				return;
			}
			if (localFile == null && M.Length > 0)
			{
				uO(0);
			}
			if (localFile != null)
			{
				localFile.Write(data, offset, count);
			}
		}

		/// <summary>Closes the local file, and the download stream when streams are closed after use.</summary>
		public void kS()
		{
			if (localFile != null)
			{
				localFile.Dispose();
				localFile = null;
			}
			if (downloadStream != null)
			{
				downloadStream.Flush();
				if (h)
				{
					downloadStream.xo();
					downloadStream = null;
				}
			}
		}

		/// <summary>Sends bytes; kind 1 marks header bytes, which raise OnHeaderBytes.</summary>
		public void Mh(byte[] data, int kind)
		{
			Send(data, 0, data.Length);
			if (kind == 1)
			{
				OnHeaderBytes(data.Length, data);
			}
		}

		public void y(string text, int kind)
		{
			Mh(Encoding.Latin1.GetBytes(text ?? ""), kind);
		}

		/// <summary>Content sent (kind 2) is counted in cfm and reported.</summary>
		protected override void OnContentSent(int kind, byte[] data, int offset, int count)
		{
			if (kind == 2)
			{
				cfm += count;
				byte[] sent = new byte[count];
				Buffer.BlockCopy(data, offset, sent, 0, count);
				OnTransferData(0, cfm, sent);
			}
		}

		/// <summary>Whether the internal security support is used instead of the platform's.</summary>
		public bool u()
		{
			return useInternalSecurity;
		}

		/// <summary>
		/// The next token of an NTLM or Negotiate exchange, Base64 encoded: an empty challenge
		/// starts the exchange, the server's challenge continues it. A user "DOMAIN\name" names
		/// its domain, otherwise cfz is used.
		/// </summary>
		public string u(string package, string user, string password, string target, string challenge)
		{
			if (string.IsNullOrEmpty(challenge) || securityContext == null)
			{
				if (securityContext != null)
				{
					securityContext.Dispose();
				}
				NegotiateAuthenticationClientOptions options = new NegotiateAuthenticationClientOptions();
				options.Package = package;
				options.TargetName = target == null || target.Contains('/') ? target : "HTTP/" + target;
				if (string.IsNullOrEmpty(user))
				{
					options.Credential = CredentialCache.DefaultNetworkCredentials;
				}
				else
				{
					int slash = user.IndexOf('\\');
					options.Credential = slash > 0
						? new NetworkCredential(user.Substring(slash + 1), password, user.Substring(0, slash))
						: new NetworkCredential(user, password, cfz);
				}
				securityContext = new NegotiateAuthentication(options);
			}
			byte[] incoming = string.IsNullOrEmpty(challenge) ? null : Convert.FromBase64String(challenge);
			NegotiateAuthenticationStatusCode status;
			byte[] outgoing = securityContext.GetOutgoingBlob(incoming, out status);
			securityLog = package + " token for " + target + ": " + status;
			if (outgoing == null && status != NegotiateAuthenticationStatusCode.Completed)
			{
				throw new ArchiveException(161, "Cannot create the " + package + " token: " + status + ".");
			}
			return outgoing == null ? "" : Convert.ToBase64String(outgoing);
		}

		/// <summary>
		/// The last step of SASL GSSAPI (RFC 4752): the server's wrapped offer of security layers
		/// is answered, wrapped with the context u(...) established, with "no security layer" and
		/// the authorization identity.
		/// </summary>
		public string CompleteKerberosAuth(string challenge, string authorizationId)
		{
			if (securityContext == null || !securityContext.IsAuthenticated)
			{
				throw new ArchiveException(161, "The Kerberos security context is not established.");
			}
			byte[] offer = string.IsNullOrEmpty(challenge) ? new byte[0] : Convert.FromBase64String(challenge);
			if (offer.Length > 0)
			{
				int start, length;
				bool encrypted;
				NegotiateAuthenticationStatusCode unwrapped = securityContext.UnwrapInPlace(offer, out start, out length, out encrypted);
				if (unwrapped != NegotiateAuthenticationStatusCode.Completed || length < 4)
				{
					throw new ArchiveException(161, "Cannot read the Kerberos security layer offer: " + unwrapped + ".");
				}
			}
			byte[] identity = Encoding.UTF8.GetBytes(authorizationId ?? "");
			byte[] answer = new byte[4 + identity.Length];
			answer[0] = 1;
			Buffer.BlockCopy(identity, 0, answer, 4, identity.Length);
			ArrayBufferWriter<byte> wrapped = new ArrayBufferWriter<byte>();
			bool isEncrypted;
			NegotiateAuthenticationStatusCode status = securityContext.Wrap(answer, wrapped, false, out isEncrypted);
			if (status != NegotiateAuthenticationStatusCode.Completed)
			{
				throw new ArchiveException(161, "Cannot wrap the Kerberos answer: " + status + ".");
			}
			securityLog = "Kerberos security layer: none";
			return Convert.ToBase64String(wrapped.WrittenSpan);
		}

		/// <summary>What the last token exchange reported.</summary>
		public string R()
		{
			return securityLog;
		}

		/// <summary>Hosts reached without the proxy.</summary>
		public string yo()
		{
			return proxyExceptions;
		}

		/// <summary>The name of this machine, sent as the NTLM workstation.</summary>
		public string yT()
		{
			return Environment.MachineName;
		}

		/// <summary>Marks that the last URL had a port that is not a number.</summary>
		public void SW(bool value)
		{
			if (value)
			{
				NotifyLog(1, "The URL has a malformed port; the default port is used.", "Info");
			}
		}

		/// <summary>Ends an operation: no more received data is handed on until asked for.</summary>
		public void xQ()
		{
			fV(false);
			SA(true);
			qY(ConnectionContext.x);
		}

		/// <summary>Called when the component is reset, to put its settings back.</summary>
		public override void ResetToDefaults()
		{
			base.ResetToDefaults();
			M = "";
			cfi = "";
			cfh = null;
			downloadStream = null;
		}

		internal virtual void ResetTransfer()
		{
			cfm = 0;
			cfn[0].i = 0;
			cfn[1].i = 0;
		}

		public override void Release(bool disposing)
		{
			kS();
			if (securityContext != null)
			{
				securityContext.Dispose();
				securityContext = null;
			}
			base.Release(disposing);
		}

		public virtual void OnStartTransfer(int direction)
		{
		}

		public virtual void OnTransferData(int direction, long count, byte[] data)
		{
		}

		public virtual void OnHeaderBytes(int count, byte[] data)
		{
		}

		public virtual void OnEndTransfer(int direction)
		{
		}

		public virtual void OnTransferError(int code, string description)
		{
		}

		protected internal override string GetOrSetOption(ArgumentReader setting)
		{
			if (setting.L("UseInternalSecurityAPI"))
			{
				if (setting.J())
				{
					return useInternalSecurity ? "True" : "False";
				}
				useInternalSecurity = setting.A();
			}
			else if (setting.L("ProxyExceptionsList"))
			{
				if (setting.J())
				{
					return proxyExceptions;
				}
				proxyExceptions = setting.G();
			}
			else
			{
				return base.GetOrSetOption(setting);
			}
			return "";
		}
	}
}
