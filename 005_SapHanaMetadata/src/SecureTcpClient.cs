/*
 * Adapts a ConfigurationLoader socket connection to IByteTransport and implements its event
 * callbacks; the loader is constructed with this object. Configuration setters forward to the
 * loader, some as name=value option strings, and SendBytes pushes outgoing bytes through it.
 * Inbound data arrives in DispatchData and goes to the data handler when one is set, otherwise to
 * the stream handler, and any handler failure is kept in lastException for GetLastException.
 * OnServerAuthentication judges server certificates with CertificateValidator first and the
 * configured policy last.
 */
using System;
using System.Threading;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal sealed class SecureTcpClient : ITcpClientEvents, IByteTransport
    {
        /// <summary>
        /// Kept as given so that OnServerAuthentication can pass it to CertificateValidator.
        /// </summary>
        private string sslServerCert;
        private ILogger logger;
        private string dataSource;
        private IReceivedDataHandler dataHandler;
        private ReceiveHandler streamHandler;
        private string connectionLabel;
        private string connectionId;
        private readonly ConfigurationLoader connection;
        private EvaluationException lastException;
        /// <summary>
        /// Defaults to NullCertValidator.Instance, so the policy calls in OnServerAuthentication
        /// meet null only if SetSslPolicy was given null.
        /// </summary>
        private CertValidatorBase sslPolicy = NullCertValidator.Instance;

        public SecureTcpClient(string host, int port)
        {
            connection = new ConfigurationLoader(this);
            connection.B("MaxLineLength=65536");
            connection.B("InBufferSize=0x40000");
            // A colon in the host selects IPv6; for example, "::1" gives UseIPv6=true, while
            // "db.local" and a null host give false.
            if (host != null && host.IndexOf(":") > -1)
            {
                connection.B("UseIPv6=true");
            }
            else
            {
                connection.B("UseIPv6=false");
            }
            connection.B("SSLIncludeCertChain=1");
            connection.W(false);
            connection.e(host);
            connection.u(port);
            connection.C("NONE");
            // Replaced by the bracketed connection id once SetConnectionId receives a non-null id.
            connectionLabel = "ClientPort";
        }

        public string GetOption(string option)
        {
            return connection.B(option);
        }

        public void SetEnabled(bool enabled)
        {
            connection.W(enabled);
        }

        public void SetTimeout(int timeout)
        {
            // A value of zero leaves the current timeout untouched instead of being forwarded.
            if (timeout == 0)
            {
                return;
            }
            connection.R(timeout);
        }

        public void SetProxy(int proxyType, string proxyServer, string proxyUser, string proxyPassword)
        {
            connection.P(proxyType, proxyServer, proxyUser, proxyPassword);
        }

        /// <summary>
        /// Installs the server certificate in up to three steps, in order. First, cert is handed to
        /// connection.t when aaN accepts it. Second, the text produced by A is handed to
        /// connection.K when t was not used. Third, SSLServerCACerts is set from that text whenever
        /// it is non-empty. Failures of t or K are logged at level 4 and rethrown as a plain
        /// Exception whose message includes the original, while a failure of the last step is only
        /// logged.
        /// </summary>
        public void SetSslServerCert(string cert)
        {
            sslServerCert = cert;
            bool loadedFromFile = false;
            string encoded = null;
            if (StringUtil.aaN(cert))
            {
                try
                {
                    connection.t(cert);
                    loadedFromFile = true;
                }
                catch (Exception ex)
                {
                    if (logger != null)
                    {
                        logger.Log(4, LogCategory.PV.L(connectionId).J("SSLServerCert File"), StringUtil.aMI(ex));
                    }
                    throw new Exception("Set SSL server certificate failed: " + ex);
                }
            }
            encoded = StringUtil.A(cert, false);
            // Text that contains -----BEGIN but no -----END after it is rejected before K or the
            // SSLServerCACerts option sees it; this check runs even after t has taken the
            // certificate.
            if (!StringUtil.aYV(encoded))
            {
                int begin = encoded.IndexOf("-----BEGIN");
                if (begin != -1 && encoded.IndexOf("-----END", begin + 5) == -1)
                {
                    throw new Exception("Invalid certificate, could not find trailer after -----BEGIN");
                }
            }
            if (!loadedFromFile && encoded != null && encoded.Length > 0)
            {
                try
                {
                    connection.K(9, encoded, "", "*");
                }
                catch (Exception ex)
                {
                    if (logger != null)
                    {
                        logger.Log(4, LogCategory.PV.L(connectionId).J("SSLServerCert Encoded"), StringUtil.aMI(ex));
                    }
                    throw new Exception("Set SSL server certificate failed: " + ex);
                }
            }
            try
            {
                if (encoded != null && encoded.Length > 0)
                {
                    connection.B("SSLServerCACerts=" + encoded);
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Log(4, LogCategory.PV.L(connectionId).J("SSLServerCACert"), StringUtil.aMI(ex));
                }
            }
        }

        public void SetLogger(ILogger value)
        {
            logger = value;
        }

        public void SetSslPolicy(CertValidatorBase policy)
        {
            sslPolicy = policy;
        }

        public void SetDataSource(string value)
        {
            dataSource = value;
        }

        public void SetConnectionId(string id)
        {
            if (id != null)
            {
                connectionId = id;
                // Null ids are ignored, which keeps the previous id and label; the id qualifies
                // every log category used below.
                connectionLabel = "[Connection: " + id + "]";
            }
        }

        public void SetDataHandler(IReceivedDataHandler handler)
        {
            dataHandler = handler;
        }

        public void SetStreamHandler(ReceiveHandler handler)
        {
            streamHandler = handler;
        }

        public void WriteBytes(byte[] data)
        {
            // data.Length is read here, so a null array throws NullReferenceException, whereas
            // SendBytes itself returns quietly on null.
            SendBytes(data, 0, data.Length);
        }

        public void SetConfig(string value)
        {
            connection.C(value);
        }

        public void SetMaxLineLength(int length)
        {
            connection.m(length);
        }

        public void SetSslKey(string key)
        {
            connection.v(key);
        }

        public void SetBufferSize(int size)
        {
            connection.q(size);
        }

        public void SetHost(string host)
        {
            connection.y(host);
        }

        public void SetLocalAddress(string address)
        {
            connection.J(address);
        }

        public void SetLocalPort(int port)
        {
            connection.D(port);
        }

        public bool IsConnected()
        {
            return connection.F();
        }

        public void SetSslEnabled(bool enabled)
        {
            connection.O(enabled);
        }

        public void Connect()
        {
            connection.t();
        }

        public int GetBufferSize()
        {
            return connection.m();
        }

        public void Disconnect()
        {
            connection.O();
        }

        /// <summary>
        /// Monitor.PulseAll requires the caller to hold the lock on the connection object;
        /// otherwise it throws SynchronizationLockException.
        /// </summary>
        public void NotifyWaiters()
        {
            Monitor.PulseAll(connection);
        }

        public void SetLocalInterface(string value)
        {
            connection.e(value);
        }

        public void SetTimeoutSeconds(int seconds)
        {
            connection.u(seconds);
        }

        public void Reset()
        {
            connection.u();
        }

        public void OnInitialize()
        {
        }

        public int GetLastErrorCode()
        {
            return connection.K();
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public string GetLastError()
        {
            return connection.J();
        }

        public EvaluationException GetLastException()
        {
            return lastException;
        }

        public void SendBytes(byte[] data, int offset, int count)
        {
            // Null data or a zero count sends nothing and logs nothing; otherwise Send End is
            // logged at level 3 after G returns.
            if (data == null || count == 0)
            {
                return;
            }
            connection.G(data, offset, count);
            if (logger != null)
            {
                logger.Log(3, LogCategory.Pa.L(connectionId), "Send End.");
            }
        }

        public void OnConnected(int code, string description)
        {
            if (logger != null)
            {
                logger.Log(2, LogCategory.PC.L(connectionId), "Connected (" + code + " - " + description + ")");
            }
        }

        /// <summary>
        /// accept is a one-element array used as an in/out flag. The CertificateValidator check
        /// runs only when sslPolicy.ValidationFailed() and accept[0] are both false, and its
        /// exceptions are logged at level 0 and swallowed, leaving accept[0] as it was. The
        /// policy's ValidateCertificate runs last on every call and is given the connection, so it
        /// can still change the outcome; the logged Accept value is captured before that step.
        /// </summary>
        public void OnServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
        {
            if (!sslPolicy.ValidationFailed() && !accept[0])
            {
                try
                {
                    accept[0] = CertificateValidator.ValidateCertificate(connectionId, StringUtil.aYQ(sslServerCert), logger, certEncoded, accept[0]);
                }
                catch (Exception ex)
                {
                    if (logger != null)
                    {
                        logger.Log(0, LogCategory.PV.L(connectionId), XmlParseException.e(ex));
                    }
                }
            }
            if (logger != null)
            {
                logger.Log(2, LogCategory.PV.L(connectionId), "SSLServerAuthentication");
                logger.Log(3, LogCategory.PV.L(connectionId), "CertEncoded: ");
                logger.Log(3, LogCategory.PV.L(connectionId), certEncoded, 0, certEncoded.Length);
                logger.Log(3, LogCategory.PV.L(connectionId), "Subject: " + subject);
                logger.Log(3, LogCategory.PV.L(connectionId), "Issuer: " + issuer);
                logger.Log(3, LogCategory.PV.L(connectionId), "Status: " + status);
                logger.Log(3, LogCategory.PV.L(connectionId), "Accept: " + (accept[0] ? "true" : "false"));
            }
            sslPolicy.ValidateCertificate(logger, certEncoded, connection, accept);
        }

        /// <summary>
        /// Null data is dropped. A data handler, when set, takes priority and receives the whole
        /// array; the stream handler is used only when there is no data handler, and it is given
        /// connection.L() as the length. Whenever a stream handler is set, connection.L() is also
        /// called once before either branch and its result is discarded. Handler exceptions are
        /// logged at level 0 and stored in lastException, an EvaluationException as it is and any
        /// other exception wrapped in a new EvaluationException.
        /// </summary>
        public void DispatchData(byte[] data, bool endOfLine)
        {
            if (data == null)
            {
                return;
            }
            if (streamHandler != null)
            {
                connection.L();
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
                        logger.Log(0, LogCategory.PC.L(connectionId), ErrorLogText.C(ex));
                    }
                    if (ex is EvaluationException)
                    {
                        lastException = (EvaluationException)ex;
                    }
                    else
                    {
                        lastException = new EvaluationException(null, StringUtil.aMI(ex), ex);
                    }
                }
            }
            else if (streamHandler != null)
            {
                try
                {
                    streamHandler.Write(data, 0, connection.L());
                }
                catch (Exception ex)
                {
                    if (logger != null)
                    {
                        logger.Log(0, LogCategory.PC.L(connectionId), ErrorLogText.C(ex));
                    }
                    if (ex is EvaluationException)
                    {
                        lastException = (EvaluationException)ex;
                    }
                    else
                    {
                        lastException = new EvaluationException(null, StringUtil.aMI(ex), ex);
                    }
                }
            }
        }

        public void OnConnectionStatus(string eventName, int code, string description)
        {
            if (logger != null)
            {
                logger.Log(2, LogCategory.PV.L(connectionId), "ConnectionStatus: " + eventName + " (" + code + " - " + description + ")");
            }
        }

        public void OnDisconnected(int code, string description)
        {
            if (logger != null)
            {
                logger.Log(2, LogCategory.PV.L(connectionId), "Disconnected (" + code + " - " + description + ")");
            }
        }

        /// <summary>
        /// Socket errors are only logged at level 0 and do not set lastException; status changes
        /// and disconnects above log at level 2.
        /// </summary>
        public void OnError(int code, string description)
        {
            if (logger != null)
            {
                logger.Log(0, LogCategory.PV.L(connectionId), "Socket Error (" + code + " - " + description + ")");
            }
        }

        public void OnReady()
        {
        }

        public void OnSslStatus(string message)
        {
            if (logger != null)
            {
                logger.Log(3, LogCategory.PV.L(connectionId), "SSLStatus: " + message);
            }
        }
    }
}
