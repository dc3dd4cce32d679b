// Stand-in in part: its SSH tunnel (f()) refuses to connect (NotSupportedException); plain TCP, firewalls and TLS are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    /// <summary>
    /// The session's TCP connection. x(true) connects, through a firewall when N chose one (1 HTTP
    /// tunnel, 2 SOCKS4, 3 SOCKS5; I, J, Y and B give its host, port, user and password) and with
    /// TLS when T is "AUTOMATIC" (I gives a client certificate, O the server certificate to trust:
    /// its text, file or thumbprint, or "*" for any). A background reader hands every received
    /// block to the handler set with Q; Send writes a request. b tells whether it is connected, R
    /// disconnects. l gives the logger of the traffic (U a data connection whose logger is used when
    /// l gave none), mu the name the traffic is logged under, r the timeout in milliseconds, m keep-alive,
    /// E stores "Name=Value" settings. SSH tunnels (K, a, P, W, G, C, x, f) are kept as set, but
    /// connecting through one is not joined to the library's SSH client xCj (as SshTunnelClient is).
    /// </summary>
    internal sealed class MessageSender
    {
        /// <summary>
        /// Guards client, stream and handler, which the caller's thread and the reader thread both
        /// touch.
        /// </summary>
        private readonly object gate = new object();
        private readonly string host;
        private readonly int port;
        private readonly Dictionary<string, string> config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly PacketLogger packetLogger = new PacketLogger();
        private ILogger logger;
        private ReceiveHandler handler;
        private TcpClient client;
        private Stream stream;
        private bool keepAlive;
        private int timeout;
        private string sslStartMode = "NONE";
        private int clientCertType;
        private string clientCert;
        private string clientCertPassword;
        private string clientCertSubject;
        private string serverCert;
        private bool useSsh;
        private string sshServer;
        private int sshPort = 22;
        private string sshUser;
        private string sshPassword;
        private string sshFingerprint;
        private string sshAuthMode;
        private string[] sshClientCert;
        private string firewallHost;
        private int firewallPort;
        private string firewallUser;
        private string firewallPassword;
        /// <summary>
        /// 0 means no firewall; x reads 1 to 3 as HTTP tunnel, SOCKS4 and SOCKS5.
        /// </summary>
        private int firewallType;

        public MessageSender(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        public bool b()
        {
            // Becomes false after R, or after the reader thread ends its connection.
            return client != null && client.Connected && stream != null;
        }

        public void l(ILogger logger)
        {
            // Setting a logger here also keeps U from replacing it.
            this.logger = logger;
            packetLogger.SetLogger(logger);
        }

        public void U(IDataConnection connection)
        {
            if (logger == null && connection != null)
            {
                packetLogger.SetLogger(connection.GetLogger());
            }
        }

        public void mu(string name)
        {
            packetLogger.SetModuleName(name);
        }

        public void m(bool keepAlive)
        {
            this.keepAlive = keepAlive;
        }

        public void r(int timeout)
        {
            this.timeout = timeout;
        }

        public void E(string setting)
        {
            int equals = setting.IndexOf('=');
            // A setting without '=' is stored with an empty value; the name is trimmed but the
            // value is not, so "Mode = x" stores " x" under "Mode".
            config[equals < 0 ? setting.Trim() : setting.Substring(0, equals).Trim()] = equals < 0 ? "" : setting.Substring(equals + 1);
        }

        public void I(int certType, string cert, string password, string subject)
        {
            clientCertType = certType;
            clientCert = cert;
            clientCertPassword = password;
            clientCertSubject = subject;
        }

        public void O(string cert)
        {
            serverCert = cert;
        }

        public void T(string mode)
        {
            // null becomes "NONE"; only "AUTOMATIC", in any case, starts TLS in x.
            sslStartMode = mode ?? "NONE";
        }

        public void K(bool useSsh)
        {
            this.useSsh = useSsh;
        }

        public void a(string server)
        {
            sshServer = server;
        }

        public void P(int port)
        {
            sshPort = port;
        }

        public void W(string user)
        {
            sshUser = user;
        }

        public void G(string password)
        {
            sshPassword = password;
        }

        public void C(string fingerprint)
        {
            sshFingerprint = fingerprint;
        }

        public void x(int certType, string cert, string password, string subject)
        {
            // The SSH client certificate is kept as four strings, its type as text.
            sshClientCert = new string[] { certType.ToString(), cert, password, subject };
        }

        public void f(string authMode)
        {
            sshAuthMode = authMode;
        }

        public void f()
        {
            // Always throws; x calls it before any socket opens when K(true) was set.
            throw new NotSupportedException("MessageSender: an SSH tunnel to " + sshServer + ":" + sshPort + " is not joined to the library's SSH client (xCj).");
        }

        public void I(string server)
        {
            firewallHost = server;
        }

        public void J(int port)
        {
            firewallPort = port;
        }

        public void Y(string user)
        {
            firewallUser = user;
        }

        public void B(string password)
        {
            firewallPassword = password;
        }

        public void N(int type)
        {
            firewallType = type;
        }

        public void Q(ReceiveHandler handler)
        {
            lock (gate)
            {
                this.handler = handler;
            }
        }

        /// <summary>
        /// Order matters: TCP to the firewall or host, then the firewall handshake, then TLS over
        /// the tunnel, then the stream is published under gate and the reader starts.
        /// </summary>
        public void x(bool connect)
        {
            if (!connect)
            {
                R();
                return;
            }
            if (b())
            {
                return;
            }
            if (useSsh)
            {
                f();
            }
            // A firewall is used only when both a type and a host are set.
            bool viaFirewall = firewallType > 0 && !string.IsNullOrEmpty(firewallHost);
            TcpClient tcp = new TcpClient();
            try
            {
                tcp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive);
                System.Threading.Tasks.Task connecting = viaFirewall ? tcp.ConnectAsync(firewallHost, firewallPort > 0 ? firewallPort : DefaultFirewallPort()) : tcp.ConnectAsync(host, port);
                // With a timeout of 0 there is no limit, and GetResult below waits for the
                // connection and throws its failure.
                if (timeout > 0 && !connecting.Wait(timeout))
                {
                    throw new TimeoutException("Timed out connecting to " + host + ":" + port + ".");
                }
                connecting.GetAwaiter().GetResult();
                if (timeout > 0)
                {
                    // Only writes get the timeout; the reader thread blocks until data arrives or
                    // the connection closes.
                    tcp.SendTimeout = timeout;
                }
                Stream network = tcp.GetStream();
                if (viaFirewall)
                {
                    OpenThroughFirewall(network);
                }
                if (string.Equals("AUTOMATIC", sslStartMode, StringComparison.OrdinalIgnoreCase))
                {
                    network = StartTls(network);
                }
                lock (gate)
                {
                    client = tcp;
                    stream = network;
                }
            }
            catch
            {
                // Any failure, including a refused tunnel or TLS handshake, disposes the socket
                // before the exception continues.
                tcp.Dispose();
                throw;
            }
            Thread reader = new Thread(Receive);
            reader.IsBackground = true;
            reader.Name = "reply reader " + host + ":" + port;
            // The reader gets the stream itself so that, when it ends, it can tell whether that
            // stream is still the current one.
            reader.Start(stream);
        }

        public void R()
        {
            TcpClient closing;
            lock (gate)
            {
                // The fields are cleared under the lock but the socket is disposed outside it;
                // this makes the reader's Read fail, and the reader then leaves the new fields
                // alone.
                closing = client;
                client = null;
                stream = null;
            }
            if (closing != null)
            {
                closing.Dispose();
            }
        }

        public void Send(byte[] data, int offset, int count)
        {
            // Read once into a local so a concurrent R cannot null it mid-call; writes are not
            // serialized by gate.
            Stream target = stream;
            if (target == null)
            {
                throw new IOException("The connection to " + host + ":" + port + " is not open.");
            }
            packetLogger.LogSendBegin(data, offset, count);
            target.Write(data, offset, count);
            target.Flush();
        }

        private void Receive(object source)
        {
            Stream input = (Stream)source;
            byte[] buffer = new byte[65536];
            try
            {
                int read;
                // Each block is handed over in the same buffer, which the next Read overwrites, so
                // the handler must copy what it keeps.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    packetLogger.LogDataIn(buffer, 0, read);
                    ReceiveHandler target;
                    lock (gate)
                    {
                        target = handler;
                    }
                    if (target != null)
                    {
                        target.Write(buffer, 0, read);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (gate)
            {
                // Clears the fields only if no R or new connection replaced this stream meanwhile.
                if (stream == input)
                {
                    client.Dispose();
                    client = null;
                    stream = null;
                }
            }
        }

        private int DefaultFirewallPort()
        {
            // Port 80 for the HTTP tunnel, 1080 for SOCKS.
            return firewallType == 1 ? 80 : 1080;
        }

        private Stream StartTls(Stream network)
        {
            SslStream ssl = new SslStream(network, false, CheckServerCertificate);
            SslClientAuthenticationOptions options = new SslClientAuthenticationOptions();
            // The name checked and sent is the destination host, not the firewall.
            options.TargetHost = host;
            X509Certificate2 certificate = LoadClientCertificate();
            if (certificate != null)
            {
                options.ClientCertificates = new X509CertificateCollection(new X509Certificate[] { certificate });
            }
            ssl.AuthenticateAsClient(options);
            return ssl;
        }

        /// <summary>The client certificate: PEM text or a PEM file holding certificate and key, or a PKCS#12 file or base64 blob.</summary>
        private X509Certificate2 LoadClientCertificate()
        {
            if (string.IsNullOrEmpty(clientCert))
            {
                return null;
            }
            // clientCert is read as a file when such a file exists, else used as the text itself.
            string text = File.Exists(clientCert) ? File.ReadAllText(clientCert) : clientCert;
            if (text.Contains("-----BEGIN"))
            {
                // Passing the text twice takes both the certificate and its private key from the
                // same PEM.
                return X509Certificate2.CreateFromPem(text, text);
            }
            byte[] pkcs12 = File.Exists(clientCert) ? File.ReadAllBytes(clientCert) : Convert.FromBase64String(clientCert);
            return X509CertificateLoader.LoadPkcs12(pkcs12, clientCertPassword);
        }

        private bool CheckServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Chains the platform accepts pass unchanged; "*" accepts any certificate.
            if (errors == SslPolicyErrors.None || serverCert == "*")
            {
                return true;
            }
            if (string.IsNullOrEmpty(serverCert) || certificate == null)
            {
                return false;
            }
            // Colons and spaces are removed, so "AB:CD ..." and "abcd..." both match the
            // certificate's hash string.
            string thumbprint = serverCert.Replace(":", "").Replace(" ", "");
            if (string.Equals(thumbprint, certificate.GetCertHashString(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            try
            {
                string text = File.Exists(serverCert) ? File.ReadAllText(serverCert) : serverCert;
                // A PEM text or file, else base64 of a DER certificate; the raw bytes must equal
                // the server's exactly.
                X509Certificate2 trusted = text.Contains("-----BEGIN") ? X509Certificate2.CreateFromPem(text) : X509CertificateLoader.LoadCertificate(Convert.FromBase64String(text));
                return trusted.RawData.AsSpan().SequenceEqual(certificate.GetRawCertData());
            }
            catch (Exception)
            {
                // A serverCert that loads as neither refuses the connection.
                return false;
            }
        }

        private void OpenThroughFirewall(Stream network)
        {
            // The handshake runs on the plain stream before TLS, so TLS goes end to end through
            // the tunnel.
            if (firewallType == 1)
            {
                string target = host + ":" + port;
                string request = "CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n";
                if (!string.IsNullOrEmpty(firewallUser))
                {
                    request += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(firewallUser + ":" + firewallPassword)) + "\r\n";
                }
                byte[] bytes = Encoding.ASCII.GetBytes(request + "\r\n");
                network.Write(bytes, 0, bytes.Length);
                StringBuilder reply = new StringBuilder();
                // Bytes are read one at a time up to the blank line, so none of the tunneled data
                // is consumed.
                while (!reply.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
                {
                    int next = network.ReadByte();
                    if (next < 0)
                    {
                        break;
                    }
                    reply.Append((char)next);
                }
                string status = reply.ToString();
                int space = status.IndexOf(' ');
                // The text after the first space must start with 200, as in "HTTP/1.1 200
                // Connection established"; a reply cut off by end of stream fails here.
                if (space < 0 || !status.Substring(space + 1).StartsWith("200", StringComparison.Ordinal))
                {
                    throw new IOException("The firewall refused the tunnel to " + target + ": " + status.Split('\r')[0]);
                }
            }
            else if (firewallType == 2)
            {
                MemoryStream request = new MemoryStream();
                // Version 4, command 1 (connect), then the port high byte first.
                request.WriteByte(4);
                request.WriteByte(1);
                request.WriteByte((byte)(port >> 8));
                request.WriteByte((byte)port);
                IPAddress address;
                bool literal = IPAddress.TryParse(host, out address) && address.AddressFamily == AddressFamily.InterNetwork;
                request.Write(literal ? address.GetAddressBytes() : new byte[] { 0, 0, 0, 1 });
                request.Write(Encoding.ASCII.GetBytes(firewallUser ?? ""));
                request.WriteByte(0);
                if (!literal)
                {
                    request.Write(Encoding.ASCII.GetBytes(host));
                    request.WriteByte(0);
                }
                network.Write(request.ToArray());
                byte[] reply = ReadExactly(network, 8);
                // The second reply byte is 0x5A when the request is granted.
                if (reply[1] != 0x5A)
                {
                    throw new IOException("The SOCKS4 firewall refused the connection to " + host + ":" + port + " (" + reply[1] + ").");
                }
            }
            else if (firewallType == 3)
            {
                bool login = !string.IsNullOrEmpty(firewallUser);
                // Offers method 0 (no login) and, when a user is set, method 2 (user and
                // password).
                network.Write(login ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
                byte[] choice = ReadExactly(network, 2);
                if (choice[1] == 2 && login)
                {
                    byte[] user = Encoding.UTF8.GetBytes(firewallUser);
                    byte[] password = Encoding.UTF8.GetBytes(firewallPassword ?? "");
                    MemoryStream auth = new MemoryStream();
                    // Sub-negotiation version 1 with length-prefixed user and password.
                    auth.WriteByte(1);
                    auth.WriteByte((byte)user.Length);
                    auth.Write(user);
                    auth.WriteByte((byte)password.Length);
                    auth.Write(password);
                    network.Write(auth.ToArray());
                    if (ReadExactly(network, 2)[1] != 0)
                    {
                        throw new IOException("The SOCKS5 firewall refused the user " + firewallUser + ".");
                    }
                }
                else if (choice[1] != 0)
                {
                    throw new IOException("The SOCKS5 firewall accepts none of the offered logins.");
                }
                byte[] name = Encoding.ASCII.GetBytes(host);
                MemoryStream request = new MemoryStream();
                // Connect request with address type 3, a length-prefixed host name.
                request.Write(new byte[] { 5, 1, 0, 3, (byte)name.Length });
                request.Write(name);
                request.WriteByte((byte)(port >> 8));
                request.WriteByte((byte)port);
                network.Write(request.ToArray());
                byte[] reply = ReadExactly(network, 4);
                if (reply[1] != 0)
                {
                    throw new IOException("The SOCKS5 firewall refused the connection to " + host + ":" + port + " (" + reply[1] + ").");
                }
                // The bound address that follows is 4 bytes for type 1, 16 for type 4, or
                // length-prefixed; it and the 2 port bytes are read and dropped so the stream
                // starts at tunnel data.
                int addressLength = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : ReadExactly(network, 1)[0];
                ReadExactly(network, addressLength + 2);
            }
        }

        private static byte[] ReadExactly(Stream network, int count)
        {
            byte[] bytes = new byte[count];
            // Throws EndOfStreamException if the stream ends before count bytes.
            network.ReadExactly(bytes, 0, count);
            return bytes;
        }
    }
}
