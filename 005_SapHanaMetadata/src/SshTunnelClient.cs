/*
 * Adapts an xCj SSH client to IByteTransport and implements its callbacks, sending data either
 * straight over an SSH channel or through a TlsClientEngine layered on that channel. Some settings
 * go to the client at once; others are stored, such as remoteHost and remotePort for
 * EnsureChannel, and proxy, trustedCert, enabledProtocols and logSslPackets, which SessionHandler
 * copies when StartSession first creates it, so they must be set before that call. Once a session
 * exists, SendChannelData and OnChannelData route through it, and data the engine delivers reaches
 * only the stream handler. OnFingerprintCheck decides host key acceptance against the configured
 * fingerprint.
 */
using System;
using System.Threading;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal sealed class SshTunnelClient : ISshClientEvents, IByteTransport
    {
        private readonly xCj client;
        private IReceivedDataHandler dataHandler;
        private ReceiveHandler streamHandler;
        private ILogger logger;
        /// <summary>
        /// Set once by EnsureChannel and used by Open, SendChannelData and OnSshPayload; it stays
        /// null until then.
        /// </summary>
        private string channelId;
        private string logModule;
        private string remoteHost;
        private int remotePort;
        /// <summary>
        /// A null or empty value makes OnFingerprintCheck accept any host key.
        /// </summary>
        private string fingerprint;
        private EvaluationException lastException;
        private int proxyType;
        private string proxyServer;
        private string proxyUser;
        private string proxyPassword;
        private string trustedCert;
        private bool logSslPackets;
        /// <summary>
        /// Non-null after StartSession; from then on, outbound and inbound channel data pass
        /// through it instead of going directly to the channel and handlers.
        /// </summary>
        private SessionHandler session;
        private CertValidatorBase sslPolicy = NullCertValidator.Instance;
        /// <summary>
        /// Protocol value given to the engine when the session is created; ApplyOption can replace
        /// it before StartSession.
        /// </summary>
        private int enabledProtocols = 4032;

        public SshTunnelClient()
        {
            client = new xCj(this);
        }

        public void SetHostName(string host)
        {
            client.e(host);
        }

        public void SetPortNumber(int port)
        {
            client.A(port);
        }

        public void SetUsername(string user)
        {
            client.X(user);
        }

        public void SetPassword(string password)
        {
            client.H(password);
        }

        public void SetFingerprint(string value)
        {
            fingerprint = value;
        }

        public void WriteBytes(byte[] data)
        {
            SendChannelData(data, 0, data.Length);
        }

        public void SetSessionId(string value)
        {
        }

        public void SetWindowSize(int size)
        {
        }

        public void SetCommand(string command)
        {
            client.B(command);
        }

        public void SetTimeoutSecs(int seconds)
        {
            client.W(seconds);
        }

        public void SetSubsystem(string value)
        {
            client.J(value);
        }

        public void SetAuthKey(string key)
        {
            client.u(key);
        }

        public void SetTunnelPort(int port)
        {
            client.q(port);
        }

        public bool IsOpen()
        {
            return client.O();
        }

        public void SetCompression(bool enabled)
        {
            client.i(enabled);
        }

        public void SetDataHandler(IReceivedDataHandler handler)
        {
            dataHandler = handler;
        }

        public void SetStreamHandler(ReceiveHandler handler)
        {
            streamHandler = handler;
        }

        public void Open()
        {
            // An existing channel id is passed to Sq before H is called; without one, only H runs.
            if (channelId != null)
            {
                client.Sq(channelId);
            }
            client.H();
        }

        public int GetStatus()
        {
            return client.u();
        }

        public void Close()
        {
            client.v();
        }

        public void NotifyWaiters()
        {
            Monitor.PulseAll(client);
        }

        public void SetRemoteHost(string host)
        {
            remoteHost = host;
        }

        public void SetRemotePort(int port)
        {
            remotePort = port;
        }

        public void StartSession()
        {
            // Created once and reused, so settings changed after the first StartSession do not
            // reach the engine; each call runs Connect again.
            if (session == null)
            {
                session = new SessionHandler(this);
            }
            session.Connect();
        }

        public void EnsureChannel()
        {
            if (channelId == null)
            {
                channelId = client.B(remoteHost, remotePort, "127.0.0.1", 0);
            }
        }

        public int GetExitCode()
        {
            return 0;
        }

        public void Dispose()
        {
            client.Dispose();
        }

        public string GetLastErrorText()
        {
            return null;
        }

        public EvaluationException GetLastException()
        {
            return lastException;
        }

        public void SendChannelData(byte[] data, int offset, int count)
        {
            if (logger != null)
            {
                logger.Log(3, LogCategory.Pa.L(logModule), "Send Begin.");
                logger.Log(3, LogCategory.Pa.L(logModule), "Send Data Length: " + count);
                logger.Log(5, LogCategory.Pa.L(logModule), data, offset, count);
            }
            // With a session, the bytes go to its SendData and the direct channel write is
            // skipped; the logging above happens on both paths.
            if (session != null)
            {
                session.SendData(data, offset, count);
                return;
            }
            // The direct path sends on channelId, which stays null until EnsureChannel has run.
            client.i(channelId, data, offset, count);
        }

        /// <summary>
        /// Handles two options locally, and each matches anywhere in the string rather than only as
        /// a prefix. LogSSLPackets sets a flag for the next SessionHandler and is still passed on
        /// to client.SB. SSLEnabledProtocols= is turned by StringHelper2.F and StringUtil.Se, using
        /// the key's length, into the new enabledProtocols value, keeps the old value if an
        /// EvaluationException is thrown, and returns an empty string without reaching the client.
        /// Any other option goes to client.SB.
        /// </summary>
        public string ApplyOption(string option)
        {
            if (option != null && option.IndexOf("LogSSLPackets") != -1)
            {
                logSslPackets = true;
            }
            if (option != null && option.IndexOf("SSLEnabledProtocols=") != -1)
            {
                try
                {
                    enabledProtocols = StringUtil.Se(StringHelper2.F(option, "SSLEnabledProtocols=".Length), enabledProtocols);
                }
                catch (EvaluationException)
                {
                }
                return "";
            }
            return client.SB(option);
        }

        public void SetEnabled(bool enabled)
        {
        }

        public void SetSessionTimeout(int timeout)
        {
            // A value of zero leaves the session timeout unchanged.
            if (timeout == 0)
            {
                return;
            }
            client.Si(timeout);
        }

        public void SetProxySettings(int type, string server, string user, string password)
        {
            // Only stored here; SessionHandler reads these values when it is created and applies
            // them when proxyServer is set.
            proxyType = type;
            proxyServer = server;
            proxyUser = user;
            proxyPassword = password;
        }

        public void SetTrustedCert(string cert)
        {
            trustedCert = cert;
        }

        public void SetPortForward(int port, string host, string user, string password)
        {
            client.q(port, host, user, password);
        }

        public void SetKeyPath(string path)
        {
            client.m(path);
        }

        public void SetLogger(ILogger value)
        {
            logger = value;
        }

        public void NotifyCertificate(string value)
        {
        }

        public void SetSslPolicy(CertValidatorBase policy)
        {
            sslPolicy = policy;
        }

        public void SetLogModule(string module)
        {
            // Null is ignored, so the current log module stays in use.
            if (module != null)
            {
                logModule = module;
            }
        }

        public void OnConnected(int code, string description)
        {
            if (logger != null)
            {
                logger.Log(2, LogCategory.PV.L(logModule), "Connected (" + code + " - " + description + ")");
            }
        }

        public void OnConnectionStatus(string eventName, int code, string description)
        {
            if (logger != null)
            {
                logger.Log(2, LogCategory.PV.L(logModule), "ConnectionStatus: " + eventName + " (" + code + " - " + description + ")");
            }
        }

        public void OnDisconnected(int code, string description)
        {
            if (logger != null)
            {
                logger.Log(2, LogCategory.PV.L(logModule), "Disconnected (" + code + " - " + description + ")");
            }
        }

        public void OnSocketError(int code, string description)
        {
            if (logger != null)
            {
                logger.Log(0, LogCategory.PV.L(logModule), "Socket Error (" + code + " - " + description + ")");
            }
        }

        public void OnRequestError(int code, string request, string message)
        {
            if (logger != null)
            {
                logger.Log(4, LogCategory.PV.L(logModule), message);
            }
        }

        public void OnChannelClosed(string channel)
        {
            if (logger != null)
            {
                logger.Log(3, LogCategory.PV.L(logModule), "SSHChannelClosed: " + channel);
            }
        }

        /// <summary>
        /// Logging here happens only without a session, because SessionHandler.OnDataReceived logs
        /// the data it delivers. With a session, the raw channel bytes go to its ReceiveData and
        /// nothing else runs. Otherwise the data handler takes priority over the stream handler,
        /// and handler exceptions are logged at level 4 and dropped without setting lastException.
        /// </summary>
        public void OnChannelData(string channel, byte[] data)
        {
            if (logger != null && session == null)
            {
                logger.Log(4, LogCategory.PC.L(logModule), "SSHChannelData:[" + channel + "]");
                logger.Log(4, LogCategory.PC.L(logModule), "Length: " + (data == null ? 0 : data.Length));
                logger.Log(5, LogCategory.PC.L(logModule), data, 0, data.Length);
            }
            if (session != null)
            {
                session.ReceiveData(data, 0, data.Length);
                return;
            }
            if (dataHandler != null)
            {
                try
                {
                    dataHandler.K(data);
                }
                catch (Exception ex)
                {
                    if (logger != null)
                    {
                        logger.Log(4, LogCategory.PC.L(logModule), "SSHChannelData," + StringUtil.aMI(ex));
                    }
                }
            }
            else if (streamHandler != null)
            {
                try
                {
                    streamHandler.Write(data, 0, data.Length);
                }
                catch (Exception ex)
                {
                    if (logger != null)
                    {
                        logger.Log(4, LogCategory.PC.L(logModule), "SSHChannelData," + StringUtil.aMI(ex));
                    }
                }
            }
        }

        public void OnChannelEof(string channel)
        {
            if (logger != null)
            {
                logger.Log(3, LogCategory.PV.L(logModule), "SSHChannelEOF:" + channel);
            }
        }

        public void OnChannelOpened(string channel)
        {
            if (logger != null)
            {
                logger.Log(3, LogCategory.PV.L(logModule), "SSHChannelOpened:" + channel);
            }
        }

        public void OnPublicKey(string user, string algorithm, byte[] key, bool[] accept)
        {
        }

        public void OnBanner(string banner)
        {
        }

        public void OnAuthPrompt(string user, string prompt, byte[] data, bool[] accept)
        {
        }

        public void OnAuthRequest(string user, string method, byte[] data)
        {
        }

        public void OnAuthMethods(string[] methods)
        {
        }

        public void OnCertificateRequest(string user, string name, string instruction, string[] prompts, bool echo)
        {
        }

        /// <summary>
        /// A null or empty fingerprint accepts any key. When StringUtil.SD holds for "*" and the
        /// fingerprint, the key is accepted at once. When SD does not hold for the fingerprint and
        /// the server's keyFingerprint, lastException is set to an EK that carries the server's
        /// fingerprint and accept[0] becomes false. Every other path sets accept[0] to true.
        /// </summary>
        public void OnFingerprintCheck(byte[] hostKey, string keyFingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept)
        {
            if (fingerprint != null && fingerprint.Length > 0)
            {
                if (StringUtil.SD("*", fingerprint))
                {
                    accept[0] = true;
                    return;
                }
                if (!StringUtil.SD(fingerprint, keyFingerprint))
                {
                    lastException = new EK("SSHFingerprintCert", StringUtil.HV("The sever’s host key does not match the RSA2 key fingerprint configured in the connection. The fingerprint of the key from the server is: <{0}>. Please set the fingerprint connection property appropriately to connect.", keyFingerprint));
                    accept[0] = false;
                    return;
                }
            }
            accept[0] = true;
        }

        public void OnSslStatus(string message)
        {
            if (logger != null)
            {
                logger.Log(3, LogCategory.PV.L(logModule), "SSHStatus: " + message);
            }
        }

        /// <summary>
        /// Runs a TlsClientEngine over the owner's SSH channel. SendData and ReceiveData feed the
        /// engine, the engine's OnSshPayload callback writes to the channel, and OnDataReceived
        /// passes what the engine delivers to the owner's stream handler.
        /// </summary>
        private sealed class SessionHandler : ITlsClientEvents
        {
            private readonly TlsClientEngine tls;
            private SshTunnelClient owner;

            public SessionHandler(SshTunnelClient tunnel)
            {
                owner = tunnel;
                tls = new TlsClientEngine(this, this);
                tls.C(true);
                // Settings are read from the tunnel at this point, so later changes to the tunnel
                // do not reach this engine.
                tls.m(tunnel.enabledProtocols);
                tls.e("*");
                // HostName comes from remoteHost, the same host that EnsureChannel uses for the
                // channel.
                tls.J("HostName=" + tunnel.remoteHost);
                tls.J("SSLIncludeCertChain=True");
                tls.J("ReuseSSLSession=False");
                if (tunnel.logSslPackets)
                {
                    tls.J("LogSSLPackets=True");
                }
                if (!StringUtil.aYV(tunnel.proxyServer))
                {
                    tls.K(tunnel.proxyType, tunnel.proxyServer, tunnel.proxyUser, tunnel.proxyPassword);
                }
                if (!StringUtil.aYV(tunnel.trustedCert))
                {
                    try
                    {
                        tls.J("SSLServerCACerts=" + StringUtil.aYQ(tunnel.trustedCert));
                    }
                    catch (EvaluationException ex)
                    {
                        // An EvaluationException here is rethrown as a plain Exception with a null
                        // message, so the StartSession call that is building the handler fails.
                        throw new Exception(null, ex);
                    }
                }
            }

            public void Connect()
            {
                tls.K();
            }

            public void SendData(byte[] data, int offset, int count)
            {
                tls.P(data, offset, count, 1);
            }

            public void ReceiveData(byte[] data, int offset, int count)
            {
                tls.G(data, offset, count);
            }

            public void OnDataReceived(byte[] data, int offset, int count)
            {
                if (owner.logger != null)
                {
                    owner.logger.Log(4, LogCategory.PC.L(owner.logModule), "Length: " + count);
                    owner.logger.Log(4, LogCategory.PC.L(owner.logModule), "SSHChannelData:[" + owner.channelId + "]");
                    owner.logger.Log(5, LogCategory.PC.L(owner.logModule), data, offset, count);
                }
                try
                {
                    // Only the stream handler receives session data; when it is null, the
                    // resulting NullReferenceException is caught and logged like any other write
                    // failure.
                    owner.streamHandler.Write(data, offset, count);
                }
                catch (Exception ex)
                {
                    if (owner.logger != null)
                    {
                        owner.logger.Log(4, LogCategory.PC.L(owner.logModule), "SSHChannelData," + StringUtil.aMI(ex));
                    }
                }
            }

            public void OnSslError(int code, string description)
            {
                if (owner.logger != null)
                {
                    owner.logger.Log(0, LogCategory.PC.L(owner.logModule), "SSL|Tls error with code " + code + ", " + description);
                }
            }

            public void OnServerHostKey(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
            {
            }

            public void OnEstablished()
            {
            }

            public void OnSshPayload(byte[] data, int offset, int count)
            {
                // A fresh array of count elements is passed with data and offset to BufferUtils.H
                // and then, with channelId, to client.i, so the channel write receives an array of
                // exactly count elements.
                byte[] payload = new byte[count];
                BufferUtils.H(data, offset, payload, 0, count);
                owner.client.i(owner.channelId, payload);
            }

            public void OnClosed()
            {
            }

            /// <summary>
            /// The CertificateValidator check runs only when ValidationFailed() and accept[0] are
            /// both false; its last argument is the current accept[0] when aYV holds for
            /// trustedCert and true otherwise. Only EvaluationException is caught and logged, and
            /// other exceptions propagate and skip the policy. The policy then runs against the
            /// engine, and logging follows it, so the logged Accept value is the final one.
            /// </summary>
            public void OnServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
            {
                try
                {
                    if (!owner.sslPolicy.ValidationFailed() && !accept[0])
                    {
                        bool noTrustedCert = StringUtil.aYV(owner.trustedCert);
                        accept[0] = CertificateValidator.IsCertificateTrusted(StringUtil.aYQ(owner.trustedCert), null, certEncoded, noTrustedCert ? accept[0] : true);
                    }
                }
                catch (EvaluationException ex)
                {
                    if (owner.logger != null)
                    {
                        owner.logger.Log(0, LogCategory.PC.L(owner.logModule), XmlParseException.e(ex));
                    }
                }
                owner.sslPolicy.ValidateCertificate(owner.logger, certEncoded, tls, accept);
                if (owner.logger != null)
                {
                    owner.logger.Log(2, LogCategory.PC.L(owner.logModule), "SSLServerAuthentication");
                    if (!StringUtil.aYV(owner.trustedCert))
                    {
                        owner.logger.Log(3, LogCategory.PC.L(owner.logModule), "User Authorized SSL Cert: [" + owner.trustedCert + "]");
                    }
                    owner.logger.Log(3, LogCategory.PC.L(owner.logModule), "Server Cert: [" + StringUtil.aMx(certEncoded) + "]");
                    owner.logger.Log(3, LogCategory.PC.L(owner.logModule), "Subject: " + subject);
                    owner.logger.Log(3, LogCategory.PC.L(owner.logModule), "Issuer: " + issuer);
                    owner.logger.Log(3, LogCategory.PC.L(owner.logModule), "Status: " + status);
                    owner.logger.Log(3, LogCategory.PC.L(owner.logModule), "Accept: " + (accept[0] ? "true" : "false"));
                }
            }

            public void OnSslStatusChanged(string message)
            {
                if (owner.logger != null)
                {
                    owner.logger.Log(3, LogCategory.PV.L(owner.logModule), "fireSSLStatus:" + message);
                }
            }
        }
    }
}
