using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SapHana.Metadata
{
	/// <summary>
	/// A TCP client connection with optional TLS, driven by the component's own thread: ka
	/// connects to the host and port set with SetRemoteHost and qc (through the firewall cgd when
	/// one is set, or takes a socket already accepted with qT). Received data waits in a buffer:
	/// ProcessPending and ProcessLoop (DoEvents) hand it to ProcessResponseData while delivery is
	/// on (fV), as whole lines ending in the qY line end while SA(true) holds, otherwise as blocks
	/// of at most the cfy limit; G and WaitForLine read one line on request. ConnectMode sets these
	/// at once (0 read on request, 1 lines, 2 blocks). SslMode is the TLS start mode (0 automatic,
	/// 1 implicit, 2 explicit, 3 none), chy the TLS state (0 none, 2 negotiating, 3 on). An error
	/// met while reading is kept in hpk (wT) and thrown by CheckPendingError. IdleTime counts the
	/// milliseconds DoEvents waited without data; past the timeout DoEvents throws. The On...
	/// members are the events of the connection; here they have no listener.
	/// </summary>
	internal abstract class ConnectionBase : ConnectionContext, IDisposable
	{
		public const int TimeoutMultiplier = 1000;

		private const int EventWait = 50;

		protected internal TcpConnection cgd = new TcpConnection();
		protected internal ArchiveException hpk;
		protected internal int hpm;
		protected internal string ReplyLine = "";
		protected internal bool Rv;
		protected internal int N;
		protected internal bool h;
		protected internal int p;
		protected internal ReceiveLimit cfy = new ReceiveLimit();

		/// <summary>The TLS start mode.</summary>
		protected internal int SslMode = 3;

		/// <summary>The TLS state: 0 none, 2 negotiating, 3 established.</summary>
		protected internal int chy;

		protected internal int timeoutSeconds = 60;
		protected internal int ConnectAttempts;
		protected internal long IdleTime;

		/// <summary>The thread running the current operation; events raised on other threads are handed to it.</summary>
		protected internal Thread bqm;

		protected internal string localHost = "";

		/// <summary>The server certificate accepted without validation ("*" for any): Base64 encoded or its SHA-1 thumbprint.</summary>
		protected internal string cfw = "";

		protected internal object Handler;
		protected internal bool connecting;
		protected internal bool shutdownTlsOnClose;
		protected internal bool tlsReuse = true;
		protected internal string tlsReuseHost = "";
		protected internal int maxLineLength;

		private Socket socket;
		private Stream stream;
		private Stream plainStream;
		private BufferedStream sendBuffer;
		private readonly List<byte> received = new List<byte>();
		private readonly object receiveLock = new object();
		private Task<int> pendingRead;
		private byte[] readBuffer;
		private CancellationTokenSource readCancel;
		private string remoteHost = "";
		private int remotePort;
		private int localPort;
		private string remoteHostOverride = "";
		private string tlsHost = "";
		private int sslProvider;
		private int sslVersion;
		private string alpnOffer = "";
		private string alpnNegotiated = "";
		private string kerberosSpn = "";
		private int receiveBufferSize = 65536;
		private int sendBufferSize;
		private int connectTimeout;
		private int sendTimeout;
		private int receiveTimeout;
		private int retryInterval;
		private bool tcpKeepAlive;
		private int keepAliveInterval;
		private bool acceptData = true;
		private bool lineMode;
		private byte[] lineEnd = h0;
		private int connectMode = 2;
		private bool closing;
		private bool asynchronous;
		private bool useIPv6;
		private bool outOfBand;
		private bool lineKept;
		private bool interrupted;
		private int lostReported = 1;
		private int lastSent;
		private string logFile = "";
		private bool isClient = true;
		private ConnectionBase parent;
		private RemoteCertificateValidationCallback sslContext;
		private X509Certificate2 certificate;
		private string certStore = "MY";
		private int certStoreType;
		private string certSubject = "";
		private string certPassword = "";
		private int proxyAuthScheme;

		private static readonly byte[] h0 = new byte[0];

		protected ConnectionBase(object owner, object context) : base(context)
		{
		}

		/// <summary>How many bytes one delivered block may hold at most (0 for no limit).</summary>
		internal sealed class ReceiveLimit
		{
			internal bool Active;
			internal int MaxCount;

			public void gf(bool value)
			{
				Active = value;
			}

			public void gw(int count)
			{
				MaxCount = count;
			}
		}

		public virtual void SetRemoteHost(string host)
		{
			remoteHost = host ?? "";
		}

		public string GetRemoteHost()
		{
			return remoteHost;
		}

		public void qc(int port)
		{
			remotePort = port;
		}

		public int Jp()
		{
			return remotePort;
		}

		/// <summary>The host name TLS is negotiated for instead of the remote host.</summary>
		public void SetRemoteHostOverride(string host)
		{
			remoteHostOverride = host ?? "";
		}

		public void SetLocalHost(string host)
		{
			localHost = host ?? "";
		}

		/// <summary>The local address: the one set, the one the connection uses, or this machine's.</summary>
		public virtual string GetLocalHost()
		{
			if (localHost.Length > 0)
			{
				return localHost;
			}
			Socket open = socket;
			if (open != null && open.LocalEndPoint is IPEndPoint end)
			{
				return end.Address.ToString();
			}
			try
			{
				foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
				{
					if (!IPAddress.IsLoopback(address) && address.AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
					{
						return address.ToString();
					}
				}
			}
			catch (SocketException)
			{
			}
			return useIPv6 ? "::1" : "127.0.0.1";
		}

		public void SetLocalPort(int port)
		{
			localPort = port;
		}

		public virtual int GetLocalPort()
		{
			Socket open = socket;
			return open != null && open.LocalEndPoint is IPEndPoint end ? end.Port : localPort;
		}

		public void SetUseIPv6(bool value)
		{
			useIPv6 = value;
		}

		public bool IsIPv6()
		{
			return useIPv6;
		}

		public void pW(int mode)
		{
			SslMode = mode;
			SwitchTlsPort();
		}

		public int GetSslStartMode()
		{
			return SslMode;
		}

		/// <summary>Turns TLS on (automatic start unless a mode is already chosen) or off.</summary>
		public void SetUseSsl(bool value)
		{
			if (!value)
			{
				pW(3);
			}
			else if (SslMode == 3)
			{
				pW(0);
			}
		}

		/// <summary>Whether the connection uses TLS.</summary>
		public bool ye()
		{
			return SslMode != 3;
		}

		/// <summary>Whether TLS can be used: the platform's TLS is the only provider here.</summary>
		public bool IsSslSupported()
		{
			return sslProvider == 0;
		}

		/// <summary>The TLS provider: 0 the platform's, 1 the internal one.</summary>
		public int JJ()
		{
			return sslProvider;
		}

		public void SetSslProvider(int provider)
		{
			sslProvider = provider;
		}

		/// <summary>The TLS versions allowed (SslProtocols flags; 0 lets the platform choose).</summary>
		public int GetSslVersion()
		{
			return sslVersion;
		}

		public void SetSslVersion(int versions)
		{
			sslVersion = versions;
		}

		/// <summary>The application protocol the server agreed to during the TLS handshake.</summary>
		public string J()
		{
			return alpnNegotiated;
		}

		/// <summary>The host name the current TLS session was negotiated for ("" without TLS).</summary>
		public string s()
		{
			return chy == 3 ? tlsHost : "";
		}

		/// <summary>The address of the connected server.</summary>
		public string Jo()
		{
			Socket open = socket;
			return open != null && open.RemoteEndPoint is IPEndPoint end ? end.Address.ToString() : "";
		}

		/// <summary>The timeout in seconds.</summary>
		public int xl()
		{
			return timeoutSeconds;
		}

		public void po(int seconds)
		{
			timeoutSeconds = seconds;
		}

		/// <summary>The timeout of connecting, in seconds (0 uses the timeout).</summary>
		public int kM()
		{
			return connectTimeout;
		}

		public int GetSendTimeout()
		{
			return sendTimeout;
		}

		/// <summary>Seconds a send may block (0 uses the timeout).</summary>
		public virtual void SetSendTimeout(int seconds)
		{
			sendTimeout = seconds;
			ApplyTimeouts(socket);
		}

		/// <summary>Seconds a read may wait for data (0 uses the timeout).</summary>
		public virtual void SetReceiveTimeout(int seconds)
		{
			receiveTimeout = seconds;
			ApplyTimeouts(socket);
		}

		/// <summary>Milliseconds between connection attempts (ConnectAttempts more are made after a failure).</summary>
		public virtual void SetRetryInterval(int milliseconds)
		{
			retryInterval = milliseconds;
		}

		/// <summary>Sets the size of the receive buffer, the largest block handed on at once.</summary>
		public void qA(int size)
		{
			receiveBufferSize = Math.Max(1, size);
		}

		/// <summary>The largest block handed on at once.</summary>
		public int Jz()
		{
			return receiveBufferSize;
		}

		/// <summary>The size of the blocks content is sent in (0 when not set).</summary>
		public int GT()
		{
			return sendBufferSize;
		}

		/// <summary>The firewall settings, handed on to another transport.</summary>
		public TcpConnection kp()
		{
			return cgd;
		}

		/// <summary>The client certificate, handed on to another transport.</summary>
		public X509Certificate2 Jb()
		{
			return GetCertificate();
		}

		/// <summary>The server certificate accepted without validation, handed on to another transport.</summary>
		public string kl()
		{
			return cfw;
		}

		/// <summary>The TLS versions allowed, handed on to another transport.</summary>
		public int Jy()
		{
			return sslVersion;
		}

		/// <summary>The local address, handed on to another transport.</summary>
		public string Jc()
		{
			return GetLocalHost();
		}

		/// <summary>The service principal name used for Kerberos; empty means HTTP/host.</summary>
		public string kQ()
		{
			return kerberosSpn;
		}

		/// <summary>Whether streams given to the component are closed once they are used.</summary>
		public bool kc()
		{
			return h;
		}

		public void SH(bool value)
		{
			h = value;
		}

		public virtual void SetKeepAlive(bool value)
		{
			tcpKeepAlive = value;
		}

		public virtual bool GetKeepAlive()
		{
			return tcpKeepAlive;
		}

		/// <summary>Seconds between TCP keep-alive probes (0 for the platform's).</summary>
		public virtual int GetKeepAliveInterval()
		{
			return keepAliveInterval;
		}

		public virtual void SetKeepAliveInterval(int seconds)
		{
			keepAliveInterval = seconds;
		}

		public virtual bool IsConnected()
		{
			return SocketOpen();
		}

		private bool SocketOpen()
		{
			return socket != null && stream != null;
		}

		/// <summary>Whether data can be sent now.</summary>
		public virtual bool IsWritable()
		{
			return SocketOpen() && hpk == null && !closing;
		}

		/// <summary>How many bytes the last send put on the connection.</summary>
		public int kf()
		{
			return lastSent;
		}

		/// <summary>Whether a disconnect is still under way.</summary>
		public bool Js()
		{
			return closing;
		}

		public void fV(bool value)
		{
			acceptData = value;
		}

		public bool Jw()
		{
			return acceptData;
		}

		public void SA(bool value)
		{
			lineMode = value;
		}

		public void qY(byte[] value)
		{
			lineEnd = value ?? h0;
		}

		/// <summary>How received data is handed on: 0 read on request (G, WaitForLine), 1 as lines, 2 as blocks.</summary>
		public int ConnectMode
		{
			get
			{
				return connectMode;
			}
			set
			{
				connectMode = value;
				acceptData = value != 0;
				lineMode = value == 1;
				if (lineMode)
				{
					lineEnd = ConnectionContext.x;
				}
			}
		}

		/// <summary>While set, waiting for data also lets other threads take the component's lock and report to it.</summary>
		public void SetAsynchronous(bool value)
		{
			asynchronous = value;
		}

		/// <summary>Marks a connection attempt as under way (ended when it connects or fails).</summary>
		public void SetConnecting(bool value)
		{
			connecting = value;
		}

		/// <summary>The encoding of received text lines.</summary>
		public string yf()
		{
			return kU();
		}

		public int GetProxyType()
		{
			return cgd == null ? 0 : cgd.K();
		}

		public void SetProxyType(int type)
		{
			Firewall().W(type);
		}

		public string GetProxyHost()
		{
			return cgd == null ? "" : cgd.L();
		}

		public void SetProxyHost(string host)
		{
			Firewall().y(host);
		}

		public int GetProxyPort()
		{
			return cgd == null ? 0 : cgd.e();
		}

		public void SetProxyPort(int port)
		{
			Firewall().O(port);
		}

		public string GetProxyUser()
		{
			return cgd == null ? "" : cgd.O();
		}

		public void SetProxyUser(string user)
		{
			Firewall().P(user);
		}

		public string GetProxyPassword()
		{
			return cgd == null ? "" : cgd.C();
		}

		public void SetProxyPassword(string password)
		{
			Firewall().q(password);
		}

		/// <summary>How the tunnel request authenticates: 0 Basic, any other value sends no credentials.</summary>
		public int GetProxyAuthScheme()
		{
			return proxyAuthScheme;
		}

		public void SetProxyAuthScheme(int scheme)
		{
			proxyAuthScheme = scheme;
		}

		public void SetProxyConnection(TcpConnection firewall)
		{
			cgd = firewall;
		}

		private TcpConnection Firewall()
		{
			if (cgd == null)
			{
				cgd = new TcpConnection();
			}
			return cgd;
		}

		public void SetParent(ConnectionBase owner)
		{
			parent = owner;
		}

		/// <summary>Whether TLS is negotiated as the client (true) or as the server.</summary>
		public void SetIsClient(bool value)
		{
			isClient = value;
		}

		/// <summary>The check the server certificate passes: a certificate set with fd (or "*") is accepted, otherwise the platform's validation decides.</summary>
		public RemoteCertificateValidationCallback GetSslContext()
		{
			return sslContext ?? ValidateServerCertificate;
		}

		public void SetSslContext(RemoteCertificateValidationCallback context)
		{
			sslContext = context;
		}

		public string kT()
		{
			return cfw;
		}

		public void fd(string acceptedCertificate)
		{
			cfw = acceptedCertificate ?? "";
		}

		private bool ValidateServerCertificate(object sender, X509Certificate presented, X509Chain chain, SslPolicyErrors errors)
		{
			string accepted = cfw.Length == 0 && parent != null ? parent.cfw : cfw;
			if (accepted == "*")
			{
				return true;
			}
			if (accepted.Length > 0 && presented != null)
			{
				string thumbprint = presented.GetCertHashString();
				string encoded = Convert.ToBase64String(presented.GetRawCertData());
				string given = accepted.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "");
				given = string.Concat(given.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
				return string.Equals(given, encoded, StringComparison.Ordinal) || string.Equals(given.Replace(":", ""), thumbprint, StringComparison.OrdinalIgnoreCase);
			}
			return errors == SslPolicyErrors.None;
		}

		public X509Certificate2 GetCertificate()
		{
			if (certificate == null && certSubject.Length > 0)
			{
				certificate = LoadCertificate();
			}
			return certificate;
		}

		public void SetCertificate(X509Certificate2 value)
		{
			certificate = value;
		}

		public string GetSslCertStore()
		{
			return certStore;
		}

		public void SetSslCertStore(string store)
		{
			certStore = store ?? "";
			certificate = null;
		}

		/// <summary>0 the user's store, 1 the machine's store, 2 a PFX file, 3 a Base64 encoded PFX.</summary>
		public int GetSslCertStoreType()
		{
			return certStoreType;
		}

		public void SetSslCertStoreType(int type)
		{
			certStoreType = type;
			certificate = null;
		}

		public string GetSslCertSubject()
		{
			return certSubject;
		}

		public void SetSslCertSubject(string subject)
		{
			certSubject = subject ?? "";
			certificate = null;
		}

		public string GetSslCertPassword()
		{
			return certPassword;
		}

		public void SetSslCertPassword(string password)
		{
			certPassword = password ?? "";
			certificate = null;
		}

		/// <summary>The client certificate of the store whose subject holds the one set ("*" takes the first with a private key).</summary>
		private X509Certificate2 LoadCertificate()
		{
			X509Certificate2Collection found = new X509Certificate2Collection();
			if (certStoreType == 2 || certStoreType == 3)
			{
				byte[] data = certStoreType == 2 ? File.ReadAllBytes(certStore) : Convert.FromBase64String(certStore);
				found.AddRange(X509CertificateLoader.LoadPkcs12Collection(data, certPassword));
			}
			else
			{
				using (X509Store store = new X509Store(certStore, certStoreType == 1 ? StoreLocation.LocalMachine : StoreLocation.CurrentUser))
				{
					store.Open(OpenFlags.ReadOnly);
					found.AddRange(store.Certificates);
				}
			}
			foreach (X509Certificate2 candidate in found)
			{
				if (candidate.HasPrivateKey && (certSubject == "*" || candidate.Subject.IndexOf(certSubject, StringComparison.OrdinalIgnoreCase) >= 0))
				{
					return candidate;
				}
			}
			throw new ArchiveException(280, "No certificate with subject \"" + certSubject + "\" was found in " + certStore + ".");
		}

		public string GetLogFile()
		{
			return logFile;
		}

		/// <summary>A file the bytes sent and received are written to (empty for none).</summary>
		public void SetLogFile(string path)
		{
			logFile = path ?? "";
		}

		private void LogTraffic(string direction, byte[] data, int offset, int count)
		{
			if (logFile.Length == 0)
			{
				return;
			}
			try
			{
				File.AppendAllText(logFile, direction + " " + count + " bytes" + NewLine + Encoding.Latin1.GetString(data, offset, count) + NewLine);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>Keeps the object that listens to the component's events.</summary>
		public virtual void installDispService(object handler)
		{
			Handler = handler;
		}

		/// <summary>Starts an operation on this thread: earlier errors and idle time are forgotten.</summary>
		public void ResetInput()
		{
			bqm = Thread.CurrentThread;
			hpk = null;
			IdleTime = 0;
			interrupted = false;
		}

		/// <summary>Ends the operation started with ResetInput.</summary>
		public void EndAction()
		{
			bqm = null;
			connecting = false;
		}

		/// <summary>Notes activity of count bytes on a connection serving this one: the idle time starts again.</summary>
		public void pU(int count)
		{
			Interlocked.Exchange(ref IdleTime, 0L);
		}

		/// <summary>
		/// Connects, through the firewall when one is set, and starts TLS when the start mode asks
		/// for it on connect. A failed attempt is made again ConnectAttempts times.
		/// </summary>
		public void ka()
		{
			if (SocketOpen())
			{
				return;
			}
			if (remoteHost.Length == 0)
			{
				throw new ArchiveException(104, "RemoteHost must be set before connecting.");
			}
			hpk = null;
			interrupted = false;
			chy = 0;
			if (SslMode != 3 && !IsSslSupported())
			{
				OnSslDisabled();
			}
			lock (receiveLock)
			{
				received.Clear();
			}
			int firewallType = cgd == null ? 0 : cgd.K();
			string host = firewallType == 0 ? remoteHost : cgd.L();
			int port = firewallType == 0 ? remotePort : cgd.e();
			for (int attempt = 0; ; attempt++)
			{
				Socket connection = null;
				try
				{
					IPAddress address = Resolve(host);
					connection = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					ConfigureSocket(connection);
					if (localHost.Length > 0 || localPort > 0)
					{
						connection.Bind(new IPEndPoint(localHost.Length > 0 ? IPAddress.Parse(localHost) : (address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any), localPort));
					}
					ConnectSocket(connection, address, port);
					Attach(connection, false);
					if (firewallType != 0)
					{
						OnConnectionLog("Firewall connection complete", 0, "OK", host + ":" + port);
						OpenTunnel(firewallType);
					}
					break;
				}
				catch (Exception e) when (e is SocketException || e is IOException || e is ArchiveException)
				{
					Close();
					if (connection != null)
					{
						connection.Dispose();
					}
					ArchiveException error = e as ArchiveException ?? new ArchiveException(e, 303, "Cannot connect to " + remoteHost + ":" + remotePort + ": " + e.Message);
					if (attempt >= ConnectAttempts || interrupted)
					{
						connecting = false;
						OnConnectResult(error.H(), error.L());
						throw error;
					}
					Thread.Sleep(Math.Max(0, retryInterval));
				}
			}
			OnConnectionLog("Remote host connected", 0, "OK", remoteHost + ":" + remotePort);
			FireConnected();
			if (SocketOpen() && (SslMode == 1 || (SslMode == 0 && remotePort == 443)))
			{
				NegotiateSsl();
			}
			if (SocketOpen())
			{
				OnDrained();
			}
		}

		private IPAddress Resolve(string host)
		{
			IPAddress parsed;
			if (IPAddress.TryParse(host, out parsed))
			{
				return parsed;
			}
			IPAddress[] addresses = Dns.GetHostAddresses(host);
			AddressFamily wanted = useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
			foreach (IPAddress address in addresses)
			{
				if (address.AddressFamily == wanted)
				{
					return address;
				}
			}
			if (addresses.Length == 0)
			{
				throw new ArchiveException(303, "Cannot resolve " + host + ".");
			}
			return addresses[0];
		}

		private void ConnectSocket(Socket connection, IPAddress address, int port)
		{
			int seconds = connectTimeout > 0 ? connectTimeout : timeoutSeconds;
			IAsyncResult pending = connection.BeginConnect(address, port, null, null);
			if (!pending.AsyncWaitHandle.WaitOne(seconds > 0 ? seconds * TimeoutMultiplier : -1))
			{
				connection.Dispose();
				throw new ArchiveException(301, "Timeout while connecting to " + address + ":" + port + ".");
			}
			connection.EndConnect(pending);
		}

		/// <summary>Sets the options of a new socket; a subclass adds its own.</summary>
		protected virtual void ConfigureSocket(Socket connection)
		{
			ApplyTimeouts(connection);
			connection.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, tcpKeepAlive);
			if (tcpKeepAlive && keepAliveInterval > 0)
			{
				try
				{
					connection.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, keepAliveInterval);
				}
				catch (SocketException)
				{
					NotifyLog(1, "The platform does not take a TCP keep-alive interval.", "Info");
				}
			}
		}

		private void ApplyTimeouts(Socket connection)
		{
			if (connection == null)
			{
				return;
			}
			int send = sendTimeout > 0 ? sendTimeout : timeoutSeconds;
			connection.SendTimeout = send > 0 ? send * TimeoutMultiplier : 0;
		}

		/// <summary>Takes a socket that is already connected (one accepted by a listener).</summary>
		public void qT(Socket accepted)
		{
			Close();
			ConfigureSocket(accepted);
			Attach(accepted, true);
		}

		private void Attach(Socket connection, bool accepted)
		{
			lock (receiveLock)
			{
				received.Clear();
				pendingRead = null;
				socket = connection;
				stream = new NetworkStream(connection, true);
				plainStream = null;
			}
			chy = 0;
			closing = false;
			Interlocked.Exchange(ref lostReported, 0);
		}

		/// <summary>Reports the connection as made: the connect attempt is over.</summary>
		protected void FireConnected()
		{
			connecting = false;
			OnConnectResult(0, "OK");
		}

		/// <summary>
		/// Asks the firewall to pass the connection on to the remote host: an HTTP CONNECT for
		/// tunnels and HTTP proxies (1, 7, 8), SOCKS4 (2, 4) or SOCKS5 (3, 5).
		/// </summary>
		private void OpenTunnel(int firewallType)
		{
			if (firewallType == 4)
			{
				firewallType = 2;
			}
			else if (firewallType == 5)
			{
				firewallType = 3;
			}
			if (firewallType == 1 || firewallType == 7 || firewallType == 8)
			{
				StringBuilder request = new StringBuilder();
				request.Append("CONNECT ").Append(remoteHost).Append(':').Append(remotePort).Append(" HTTP/1.1\r\n");
				request.Append("Host: ").Append(remoteHost).Append(':').Append(remotePort).Append("\r\n");
				if (!string.IsNullOrEmpty(cgd.O()) && proxyAuthScheme == 0)
				{
					request.Append("Proxy-Authorization: Basic ").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(cgd.O() + ":" + cgd.C()))).Append("\r\n");
				}
				request.Append("\r\n");
				byte[] bytes = Encoding.ASCII.GetBytes(request.ToString());
				OnFirewallRequest(bytes);
				stream.Write(bytes, 0, bytes.Length);
				StringBuilder reply = new StringBuilder();
				while (!reply.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
				{
					int next = stream.ReadByte();
					if (next < 0)
					{
						break;
					}
					reply.Append((char)next);
				}
				OnFirewallResponse(Encoding.ASCII.GetBytes(reply.ToString()));
				string[] status = reply.ToString().Split(' ');
				if (status.Length < 2 || !status[1].StartsWith("2", StringComparison.Ordinal))
				{
					throw new ArchiveException(272, "Firewall error: " + reply.ToString().Split('\r')[0]);
				}
			}
			else if (firewallType == 2 || firewallType == 3)
			{
				if (firewallType == 3)
				{
					SocksExchange(new byte[] { 5, 1, 0 }, 2);
				}
				byte[] host = Encoding.ASCII.GetBytes(remoteHost);
				List<byte> request = new List<byte>();
				if (firewallType == 3)
				{
					request.AddRange(new byte[] { 5, 1, 0, 3, (byte)host.Length });
					request.AddRange(host);
					request.Add((byte)(remotePort >> 8));
					request.Add((byte)remotePort);
					byte[] reply = SocksExchange(request.ToArray(), 10);
					if (reply[1] != 0)
					{
						throw new ArchiveException(272, "Firewall error: SOCKS5 reply " + reply[1] + ".");
					}
				}
				else
				{
					request.AddRange(new byte[] { 4, 1, (byte)(remotePort >> 8), (byte)remotePort, 0, 0, 0, 1 });
					request.AddRange(Encoding.ASCII.GetBytes(cgd.O() ?? ""));
					request.Add(0);
					request.AddRange(host);
					request.Add(0);
					byte[] reply = SocksExchange(request.ToArray(), 8);
					if (reply[1] != 90)
					{
						throw new ArchiveException(272, "Firewall error: SOCKS4 reply " + reply[1] + ".");
					}
				}
			}
			else
			{
				throw new ArchiveException(272, "Firewall type " + firewallType + " is not supported.");
			}
		}

		private byte[] SocksExchange(byte[] request, int replyLength)
		{
			OnFirewallRequest(request);
			stream.Write(request, 0, request.Length);
			byte[] reply = new byte[replyLength];
			int read = 0;
			while (read < replyLength)
			{
				int count = stream.Read(reply, read, replyLength - read);
				if (count <= 0)
				{
					throw new ArchiveException(272, "Firewall error: the connection was closed.");
				}
				read += count;
			}
			OnFirewallResponse(reply);
			return reply;
		}

		/// <summary>
		/// Starts TLS on the open connection (nothing when it is already on), offering the
		/// protocols of the ALPNExtension setting; the Connected event is raised again once done.
		/// </summary>
		public void NegotiateSsl()
		{
			if (chy == 3)
			{
				return;
			}
			if (!SocketOpen())
			{
				throw new ArchiveException(107, "Not connected.");
			}
			CancelPendingRead();
			chy = 2;
			Stream plain = stream;
			string host = remoteHostOverride.Length > 0 ? remoteHostOverride : tlsReuse && tlsReuseHost.Length > 0 ? tlsReuseHost : remoteHost;
			SslStream secure = new SslStream(plain, true, GetSslContext());
			try
			{
				if (isClient)
				{
					SslClientAuthenticationOptions options = new SslClientAuthenticationOptions();
					options.TargetHost = host;
					options.EnabledSslProtocols = (SslProtocols)sslVersion;
					X509Certificate2 own = GetCertificate();
					if (own != null)
					{
						options.ClientCertificates = new X509CertificateCollection { own };
					}
					if (alpnOffer.Length > 0)
					{
						options.ApplicationProtocols = new List<SslApplicationProtocol>();
						foreach (string protocol in alpnOffer.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
						{
							options.ApplicationProtocols.Add(new SslApplicationProtocol(protocol));
						}
					}
					secure.AuthenticateAsClient(options);
				}
				else
				{
					X509Certificate2 own = GetCertificate();
					if (own == null)
					{
						throw new ArchiveException(280, "A certificate is needed to negotiate TLS as the server.");
					}
					secure.AuthenticateAsServer(own, false, (SslProtocols)sslVersion, false);
				}
			}
			catch (Exception e) when (e is AuthenticationException || e is IOException)
			{
				secure.Dispose();
				chy = 0;
				EndConnection(270, "TLS handshake failed: " + e.Message);
				throw new ArchiveException(e, 270, "TLS handshake failed: " + e.Message);
			}
			lock (receiveLock)
			{
				plainStream = plain;
				stream = secure;
			}
			tlsHost = host;
			chy = 3;
			alpnNegotiated = secure.NegotiatedApplicationProtocol.ToString();
			Tb("TLS negotiated: " + secure.SslProtocol + ", " + secure.NegotiatedCipherSuite);
			OnConnectionLog("SSL handshake complete", 0, "OK", host);
			FireConnected();
		}

		/// <summary>Shuts TLS down and goes on in plain text on the same connection.</summary>
		public void StopSsl()
		{
			SslStream secure = stream as SslStream;
			if (chy != 3 || secure == null || plainStream == null)
			{
				return;
			}
			CancelPendingRead();
			int wait = timeoutSeconds > 0 ? timeoutSeconds * TimeoutMultiplier : -1;
			try
			{
				secure.ShutdownAsync().Wait(wait);
				byte[] rest = new byte[1024];
				Task<int> read;
				while ((read = secure.ReadAsync(rest, 0, rest.Length)).Wait(wait) && read.Result > 0)
				{
				}
			}
			catch (AggregateException)
			{
			}
			lock (receiveLock)
			{
				stream = plainStream;
				plainStream = null;
			}
			chy = 0;
			tlsHost = "";
			OnConnectionLog("SSL connection stopped", 0, "OK", "");
		}

		/// <summary>Opens the socket (true), or closes it (false; wait closes gracefully).</summary>
		public virtual void s(bool connect, bool wait)
		{
			if (connect)
			{
				ka();
			}
			else if (SocketOpen())
			{
				CloseSocket(wait);
				EndConnection(0, "OK");
			}
		}

		/// <summary>Connects (true), or closes the connection gracefully (false).</summary>
		public virtual void ConnectIfNeeded(bool connect)
		{
			if (connect)
			{
				ka();
				return;
			}
			if (!SocketOpen())
			{
				return;
			}
			CloseSocket(true);
			EndConnection(0, "OK");
		}

		/// <summary>Closes the socket without reporting it; graceful sends what is held back and ends the sending side first.</summary>
		protected void CloseSocket(bool graceful)
		{
			if (!SocketOpen())
			{
				return;
			}
			closing = true;
			try
			{
				if (graceful)
				{
					FlushSend();
				}
				if ((graceful || shutdownTlsOnClose) && stream is SslStream secure)
				{
					secure.ShutdownAsync().Wait(TimeoutMultiplier);
				}
				if (graceful)
				{
					socket.Shutdown(SocketShutdown.Send);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				Close();
			}
		}

		/// <summary>Closes the connection once the current operation is over.</summary>
		public void yd()
		{
			ConnectIfNeeded(false);
		}

		public virtual void MarkDisconnect()
		{
			CloseSocket(false);
			EndConnection(0, "OK");
		}

		public virtual void Connect()
		{
			ConnectIfNeeded(true);
		}

		public virtual void ConnectTo(string host, int port)
		{
			SetRemoteHost(host);
			qc(port);
			Connect();
		}

		public virtual void Logout()
		{
			ConnectIfNeeded(false);
		}

		/// <summary>Disconnects if connected and releases the internal resources.</summary>
		public virtual void CloseConnection()
		{
			ConnectIfNeeded(false);
			Release(true);
		}

		/// <summary>Interrupts the operation under way.</summary>
		public virtual void StopSession()
		{
			ResetAction();
		}

		/// <summary>Drops the connection, so that an operation waiting on it ends with an error.</summary>
		internal virtual void ResetAction()
		{
			interrupted = true;
			if (SocketOpen())
			{
				wT(new ArchiveException(301, "Interrupted."));
				CloseSocket(false);
				EndConnection(301, "Interrupted.");
			}
			connecting = false;
		}

		/// <summary>Disconnects and puts the connection settings back to their defaults.</summary>
		public virtual void ResetToDefaults()
		{
			if (SocketOpen())
			{
				CloseSocket(false);
				EndConnection(0, "OK");
			}
			remoteHost = "";
			remotePort = 0;
			localHost = "";
			localPort = 0;
			remoteHostOverride = "";
			SslMode = 3;
			timeoutSeconds = 60;
			connectTimeout = 0;
			sendTimeout = 0;
			receiveTimeout = 0;
			ConnectAttempts = 0;
			tcpKeepAlive = false;
			keepAliveInterval = 0;
			alpnOffer = "";
			cfw = "";
			hpk = null;
			IdleTime = 0;
			cgd = new TcpConnection();
			ConnectMode = 2;
		}

		private void Close()
		{
			CancelPendingRead();
			lock (receiveLock)
			{
				try
				{
					if (stream != null)
					{
						stream.Dispose();
					}
					if (plainStream != null)
					{
						plainStream.Dispose();
					}
					if (socket != null)
					{
						socket.Dispose();
					}
				}
				catch (Exception)
				{
				}
				stream = null;
				plainStream = null;
				socket = null;
				pendingRead = null;
			}
			sendBuffer = null;
			alpnNegotiated = "";
			closing = false;
			chy = 0;
		}

		/// <summary>Closes the connection and raises the Disconnected event, once for each connection made.</summary>
		protected void EndConnection(int code, string description)
		{
			Close();
			if (Interlocked.Exchange(ref lostReported, 1) == 0)
			{
				OnConnectionLost(code, description);
			}
		}

		/// <summary>
		/// While true, what is sent is held back and goes out in one piece when set back to false.
		/// </summary>
		public void qe(bool value)
		{
			if (value)
			{
				if (sendBuffer == null && stream != null)
				{
					sendBuffer = new BufferedStream(stream, 65536);
				}
			}
			else
			{
				FlushSend();
				sendBuffer = null;
			}
		}

		private void FlushSend()
		{
			if (sendBuffer != null)
			{
				sendBuffer.Flush();
			}
		}

		/// <summary>Sends bytes on the connection.</summary>
		protected internal void Send(byte[] data, int offset, int count)
		{
			if (!SocketOpen())
			{
				throw new ArchiveException(107, "Not connected.");
			}
			lastSent = 0;
			try
			{
				(sendBuffer ?? stream).Write(data, offset, count);
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException)
			{
				EndConnection(306, "Cannot send data: " + e.Message);
				throw new ArchiveException(e, 306, "Cannot send data: " + e.Message);
			}
			lastSent = count;
			LogTraffic("SEND", data, offset, count);
			OnBytesMoved(count);
		}

		/// <summary>Called after count bytes were sent or received.</summary>
		protected virtual void OnBytesMoved(int count)
		{
		}

		/// <summary>Sends text in the component's encoding.</summary>
		public void SendLine(string text)
		{
			byte[] bytes = Encoding.GetEncoding(kU()).GetBytes(text ?? "");
			Send(bytes, 0, bytes.Length);
		}

		/// <summary>Sends bytes; after SetOutOfBand(true) they go once as urgent data (not over TLS).</summary>
		public void SendRaw(byte[] data)
		{
			if (outOfBand && socket != null && chy != 3)
			{
				outOfBand = false;
				try
				{
					lastSent = socket.Send(data, SocketFlags.OutOfBand);
				}
				catch (SocketException e)
				{
					throw new ArchiveException(e, 306, "Cannot send data: " + e.Message);
				}
				return;
			}
			outOfBand = false;
			Send(data, 0, data.Length);
		}

		public void SetOutOfBand(bool value)
		{
			outOfBand = value;
		}

		/// <summary>Sends bytes; kind 2 marks content, which the transfer events report.</summary>
		public void K(byte[] data, int offset, int count, int kind)
		{
			Send(data, offset, count);
			OnContentSent(kind, data, offset, count);
		}

		protected virtual void OnContentSent(int kind, byte[] data, int offset, int count)
		{
		}

		/// <summary>Sends the content of a file.</summary>
		public virtual void SendFile(string path)
		{
			using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				byte[] block = new byte[GT() > 0 ? GT() : 65536];
				int count;
				while ((count = file.Read(block, 0, block.Length)) > 0)
				{
					K(block, 0, count, 2);
				}
			}
		}

		private int WaitMs()
		{
			int seconds = receiveTimeout > 0 ? receiveTimeout : timeoutSeconds;
			return seconds > 0 ? seconds * TimeoutMultiplier : Timeout.Infinite;
		}

		/// <summary>
		/// Reads what has arrived (waiting up to the timeout) and hands it on while delivery is on.
		/// Data left over when the server closes the connection is handed on before the connection ends.
		/// </summary>
		public virtual void ProcessPending()
		{
			if (acceptData && Deliver())
			{
				return;
			}
			if (!SocketOpen())
			{
				return;
			}
			int read = ReadMore(WaitMs());
			if (read == 0)
			{
				wT(new ArchiveException(301, "Timeout while waiting for data."));
				EndConnection(301, "Timeout while waiting for data.");
				return;
			}
			if (read < 0)
			{
				acceptData = acceptData && Buffered() > 0;
				DeliverRest();
				EndConnection(hpk == null ? 0 : hpk.H(), hpk == null ? "Connection closed by the remote host." : hpk.L());
				return;
			}
			if (acceptData)
			{
				Deliver();
			}
		}

		/// <summary>One pass of the component's event handling.</summary>
		public void xp()
		{
			ProcessPending();
		}

		/// <summary>
		/// Hands on what has arrived, waiting up to milliseconds for data. When the peer has
		/// closed while delivery is off, the connection stays until what it sent is read.
		/// </summary>
		internal virtual void ProcessLoop(int milliseconds)
		{
			if (acceptData && Deliver())
			{
				IdleTime = 0;
				return;
			}
			if (SocketOpen())
			{
				int read = Receive(milliseconds);
				if (read > 0)
				{
					IdleTime = 0;
					if (acceptData)
					{
						Deliver();
					}
					return;
				}
				if (read < 0 && (acceptData || hpk != null || Buffered() == 0))
				{
					DeliverRest();
					EndConnection(hpk == null ? 0 : hpk.H(), hpk == null ? "Connection closed by the remote host." : hpk.L());
					return;
				}
				if (read < 0)
				{
					Pause(milliseconds);
				}
			}
			else
			{
				Pause(milliseconds);
			}
			IdleTime += milliseconds;
		}

		/// <summary>Processes events for a moment; past the timeout without data it throws.</summary>
		public void DoEvents()
		{
			ProcessLoop(EventWait);
			if (timeoutSeconds > 0 && IdleTime >= (long)timeoutSeconds * TimeoutMultiplier)
			{
				IdleTime = 0;
				throw new ArchiveException(301, "Timeout.");
			}
		}

		/// <summary>Waits on the component's lock, so that other threads may take it meanwhile.</summary>
		protected void Pause(int milliseconds)
		{
			lock (SyncRoot)
			{
				Monitor.Wait(SyncRoot, Math.Max(1, milliseconds));
			}
		}

		private int Receive(int milliseconds)
		{
			if (!asynchronous)
			{
				return ReadMore(milliseconds);
			}
			int waited = 0;
			while (true)
			{
				int slice = Math.Max(0, Math.Min(10, milliseconds - waited));
				int read = ReadMore(slice);
				if (read != 0)
				{
					return read;
				}
				waited += slice;
				Pause(1);
				if (waited >= milliseconds)
				{
					return 0;
				}
			}
		}

		/// <summary>Waits up to milliseconds for more data: the count read, 0 when none came, -1 when the connection ended.</summary>
		protected int ReadMore(int milliseconds)
		{
			Task<int> read;
			byte[] buffer;
			lock (receiveLock)
			{
				if (stream == null)
				{
					return -1;
				}
				if (pendingRead == null)
				{
					readBuffer = new byte[receiveBufferSize];
					readCancel = new CancellationTokenSource();
					try
					{
						pendingRead = stream.ReadAsync(readBuffer, 0, readBuffer.Length, readCancel.Token);
					}
					catch (Exception e) when (e is IOException || e is ObjectDisposedException)
					{
						wT(new ArchiveException(e, 306, "Cannot read data: " + e.Message));
						return -1;
					}
				}
				read = pendingRead;
				buffer = readBuffer;
			}
			try
			{
				if (!read.Wait(milliseconds))
				{
					return 0;
				}
			}
			catch (AggregateException)
			{
			}
			int count;
			lock (receiveLock)
			{
				if (pendingRead != read)
				{
					return received.Count > 0 ? received.Count : 0;
				}
				pendingRead = null;
				if (read.IsCanceled)
				{
					return 0;
				}
				if (read.IsFaulted)
				{
					Exception cause = read.Exception.InnerException;
					if (cause is IOException && cause.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
					{
						wT(new ArchiveException(301, "Timeout while waiting for data."));
					}
					else if (!(cause is ObjectDisposedException) && stream != null)
					{
						wT(new ArchiveException(cause, 306, "Cannot read data: " + cause.Message));
					}
					return -1;
				}
				count = read.Result;
				if (count <= 0)
				{
					return -1;
				}
				for (int index = 0; index < count; index++)
				{
					received.Add(buffer[index]);
				}
			}
			LogTraffic("RECV", buffer, 0, count);
			OnBytesMoved(count);
			return count;
		}

		private void CancelPendingRead()
		{
			Task<int> read;
			lock (receiveLock)
			{
				read = pendingRead;
				if (read == null)
				{
					return;
				}
				readCancel.Cancel();
			}
			try
			{
				read.Wait(TimeoutMultiplier);
			}
			catch (AggregateException)
			{
			}
			lock (receiveLock)
			{
				if (pendingRead == read)
				{
					pendingRead = null;
					if (read.IsCompletedSuccessfully && read.Result > 0)
					{
						for (int index = 0; index < read.Result; index++)
						{
							received.Add(readBuffer[index]);
						}
					}
				}
			}
		}

		private int Buffered()
		{
			lock (receiveLock)
			{
				return received.Count;
			}
		}

		/// <summary>Hands buffered data on while delivery is on; true when something was handed on.</summary>
		protected bool Deliver()
		{
			bool delivered = false;
			while (acceptData)
			{
				byte[] block;
				bool asLine = lineMode && lineEnd.Length > 0;
				lock (receiveLock)
				{
					if (received.Count == 0)
					{
						break;
					}
					if (asLine)
					{
						int end = IndexOf(lineEnd);
						if (end < 0)
						{
							if (maxLineLength <= 0 || received.Count < maxLineLength)
							{
								break;
							}
							block = received.GetRange(0, maxLineLength).ToArray();
							received.RemoveRange(0, maxLineLength);
						}
						else
						{
							block = received.GetRange(0, end).ToArray();
							received.RemoveRange(0, end + lineEnd.Length);
						}
					}
					else
					{
						int count = received.Count;
						if (cfy.MaxCount > 0)
						{
							count = Math.Min(count, cfy.MaxCount);
						}
						block = received.GetRange(0, count).ToArray();
						received.RemoveRange(0, count);
					}
				}
				N = block.Length;
				delivered = true;
				ProcessResponseData(block, asLine);
			}
			return delivered;
		}

		/// <summary>Hands on everything left, the last piece even without its line end.</summary>
		protected void DeliverRest()
		{
			while (acceptData && Buffered() > 0)
			{
				if (!Deliver())
				{
					byte[] rest;
					lock (receiveLock)
					{
						rest = received.ToArray();
						received.Clear();
					}
					N = rest.Length;
					ProcessResponseData(rest, lineMode);
				}
			}
		}

		private int IndexOf(byte[] end)
		{
			for (int index = 0; index + end.Length <= received.Count; index++)
			{
				bool match = true;
				for (int k = 0; k < end.Length && match; k++)
				{
					match = received[index + k] == end[k];
				}
				if (match)
				{
					return index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Reads one line (up to CRLF) straight from the connection, skipping the first offset
		/// characters, and keeps it in ReplyLine. Without an encoding DecodeBytes turns it into text.
		/// </summary>
		public string G(int offset, string encoding)
		{
			int end;
			while (true)
			{
				lock (receiveLock)
				{
					end = IndexOf(ConnectionContext.x);
				}
				if (end >= 0 || !SocketOpen())
				{
					break;
				}
				int read = ReadMore(WaitMs());
				if (read == 0)
				{
					wT(new ArchiveException(301, "Timeout while waiting for data."));
					EndConnection(301, "Timeout while waiting for data.");
				}
				else if (read < 0)
				{
					EndConnection(hpk == null ? 0 : hpk.H(), hpk == null ? "Connection closed by the remote host." : hpk.L());
				}
			}
			byte[] line;
			lock (receiveLock)
			{
				if (end < 0)
				{
					line = received.ToArray();
					received.Clear();
				}
				else
				{
					line = received.GetRange(0, end).ToArray();
					received.RemoveRange(0, end + 2);
				}
			}
			string text = string.IsNullOrEmpty(encoding) ? DecodeBytes(line, 0, line.Length) : StringUtil2.KY(line, encoding);
			ReplyLine = offset > 0 && offset < text.Length ? text.Substring(offset) : text;
			return ReplyLine;
		}

		/// <summary>
		/// Waits for the next line, processing events (DoEvents) meanwhile, and keeps it in
		/// ReplyLine (or gives the line kept with AdvanceLine(true) again). Throws when the
		/// connection has ended with nothing left to read, or on the timeout.
		/// </summary>
		public void WaitForLine()
		{
			if (lineKept)
			{
				lineKept = false;
				return;
			}
			IdleTime = 0;
			bool wasOpen = SocketOpen();
			while (true)
			{
				byte[] line = null;
				lock (receiveLock)
				{
					int end = IndexOf(ConnectionContext.x);
					if (end >= 0)
					{
						line = received.GetRange(0, end).ToArray();
						received.RemoveRange(0, end + 2);
					}
					else if (!SocketOpen() && received.Count > 0)
					{
						line = received.ToArray();
						received.Clear();
					}
				}
				if (line != null)
				{
					ReplyLine = DecodeBytes(line, 0, line.Length);
					return;
				}
				if (!SocketOpen())
				{
					CheckPendingError();
					throw new ArchiveException(wasOpen ? 306 : 107, wasOpen ? "The connection was closed by the remote host." : "Not connected.");
				}
				DoEvents();
			}
		}

		/// <summary>Whether the next WaitForLine gives the current line again (true) or reads a new one.</summary>
		public void AdvanceLine(bool keep)
		{
			lineKept = keep;
		}

		/// <summary>Turns received bytes into text in the component's encoding.</summary>
		protected internal virtual string DecodeBytes(byte[] buffer, int start, int count)
		{
			return Encoding.GetEncoding(kU()).GetString(buffer, start, count);
		}

		/// <summary>Keeps an error to be thrown later; null clears it.</summary>
		public void wT(Exception error)
		{
			if (error == null)
			{
				hpk = null;
			}
			else if (hpk == null)
			{
				hpk = error as ArchiveException ?? new ArchiveException(error);
			}
		}

		/// <summary>Gives the kept error and forgets it.</summary>
		public ArchiveException TakeLastError()
		{
			ArchiveException error = hpk;
			hpk = null;
			return error;
		}

		/// <summary>Raises the error event for an error.</summary>
		public void gV(Exception error)
		{
			ArchiveException e = error as ArchiveException ?? new ArchiveException(error);
			ReportError(e.H(), e.L());
		}

		/// <summary>Throws the kept error, if any.</summary>
		public void CheckPendingError()
		{
			if (hpk != null)
			{
				ArchiveException error = hpk;
				hpk = null;
				throw error;
			}
		}

		/// <summary>A TLS status message.</summary>
		public virtual void Tb(string message)
		{
			NotifyLog(2, message, "SSL");
		}

		public virtual void Release(bool disposing)
		{
			CloseSocket(false);
			EndConnection(0, "OK");
		}

		public void Dispose()
		{
			Release(true);
		}

		/// <summary>Called with each piece of received data.</summary>
		public virtual void ProcessResponseData(byte[] buffer, bool lineMode)
		{
		}

		protected internal virtual void OnFirewallRequest(byte[] data)
		{
		}

		protected internal virtual void OnFirewallResponse(byte[] data)
		{
		}

		/// <summary>A step of the connection: what happened, its status code and description.</summary>
		public virtual void OnConnectionLog(string connectionEvent, int statusCode, string description, string detail)
		{
		}

		/// <summary>The Connected event: 0 when the connection (or its TLS) is up, else the error.</summary>
		public virtual void OnConnectResult(int code, string description)
		{
		}

		/// <summary>The Disconnected event.</summary>
		public virtual void OnConnectionLost(int code, string description)
		{
		}

		/// <summary>Ready to send.</summary>
		public virtual void OnDrained()
		{
		}

		public virtual void NotifyLog(int level, string message, string category)
		{
		}

		/// <summary>Called when TLS was turned on or off, to move to the port that goes with it; the base keeps its port.</summary>
		public virtual void SwitchTlsPort()
		{
		}

		/// <summary>Called on connect when TLS is asked for but no TLS provider can be used; the connection goes on in plain text.</summary>
		internal virtual void OnSslDisabled()
		{
		}

		/// <summary>Waits until events queued for the owning thread are delivered; the base queues none.</summary>
		protected internal virtual void WaitForPendingDispatch()
		{
		}

		/// <summary>Applies a "Name=Value" setting, or reads one with "Name".</summary>
		public string ApplySetting(string setting)
		{
			return GetOrSetOption(new ArgumentReader(setting));
		}

		/// <summary>The connection settings; names it does not know go to the base.</summary>
		protected internal virtual string GetOrSetOption(ArgumentReader setting)
		{
			if (setting.L("ALPNExtension"))
			{
				if (setting.J())
				{
					return alpnOffer;
				}
				alpnOffer = setting.G();
			}
			else if (setting.L("KerberosSPN"))
			{
				if (setting.J())
				{
					return kerberosSpn;
				}
				kerberosSpn = setting.G();
			}
			else if (setting.L("InBufferSize"))
			{
				if (setting.J())
				{
					return receiveBufferSize.ToString();
				}
				receiveBufferSize = Math.Max(1, setting.H());
			}
			else if (setting.L("OutBufferSize"))
			{
				if (setting.J())
				{
					return sendBufferSize.ToString();
				}
				sendBufferSize = Math.Max(0, setting.H());
			}
			else if (setting.L("Timeout"))
			{
				if (setting.J())
				{
					return timeoutSeconds.ToString();
				}
				timeoutSeconds = setting.H();
			}
			else if (setting.L("ConnectionTimeout"))
			{
				if (setting.J())
				{
					return connectTimeout.ToString();
				}
				connectTimeout = setting.H();
			}
			else if (setting.L("SSLProvider"))
			{
				if (setting.J())
				{
					return sslProvider.ToString();
				}
				sslProvider = setting.H();
			}
			else if (setting.L("SSLAcceptServerCert"))
			{
				if (setting.J())
				{
					return cfw;
				}
				cfw = setting.G();
			}
			else if (setting.L("TCPKeepAlive"))
			{
				if (setting.J())
				{
					return tcpKeepAlive ? "True" : "False";
				}
				tcpKeepAlive = setting.A();
			}
			else if (setting.L("LocalHost"))
			{
				if (setting.J())
				{
					return localHost;
				}
				localHost = setting.G();
			}
			else
			{
				return ApplyConfigurationSetting(setting);
			}
			return "";
		}
	}
}
