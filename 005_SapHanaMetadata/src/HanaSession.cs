namespace SapHana.Metadata
{
    using System;
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of a HANA session object.
    /// </summary>
    internal sealed class HanaSession : IConnectionState
    {
        /// <summary>
        /// The packet sequence.
        /// </summary>
        private int sequenceNumber; 
		/// <summary>
		/// The connection to the server.
		/// </summary>
		private MessageSender connection;

        /// <summary>
        /// The port number.
        /// </summary>
        private int port; 
		/// <summary>
		/// The host name.
		/// </summary>
		private string host;

        /// <summary>
        /// The database name.
        /// </summary>
        private string databaseName; 
		/// <summary>
		/// Lock object for thread safe locking.
		/// </summary>
		private readonly object syncRoot = new object();

		/// <summary>
		/// The last transaction ID.
		/// </summary>
		private long lastTransactionId = -1; 
		/// <summary>
		/// The connection settings.
		/// </summary>
		private readonly HanaConnectionSettings settings;
        /// <summary>
        /// The logger.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// The reply router.
        /// </summary>
        private ReplyRouter router; 
		/// <summary>
		/// The schema.
		/// </summary>
		private string schema;
        /// <summary>
        /// The number of buffers created.
        /// </summary>
        private int bufferCount;
        /// <summary>
        /// Indicates whether auto commit is enabled.
        /// </summary>
        private bool autoCommit;
        /// <summary>
        /// The session ID.
        /// </summary>
        private byte[] sessionId;
        /// <summary>
        /// The reply receiver.
        /// </summary>
        private ReplyReceiver replyReceiver; 
		/// <summary>
		/// The underlying data connection.
		/// </summary>
		private EvdeFen.Sql.IDataConnection dataConnection;
        /// <summary>
        /// The buffer pool.
        /// </summary>
        private readonly ItemList<RequestBuffer> bufferPool = new ItemList<RequestBuffer>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="HanaSession"/> class.
        /// </summary>
        /// <param name="host">
        /// The host name.
        /// </param>
        /// <param name="port">
        /// The port number.
        /// </param>
        /// <param name="settings">
        /// The connection settings.
        /// </param>
        public HanaSession(string host, int port, HanaConnectionSettings settings)
        {
            this.settings = settings;
            this.host = host;
            this.port = port;
            // The database name from the settings is stored upper-cased, like the one passed to
            // the other constructor.
            SetDatabaseName(settings.Database);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaSession"/> class.
        /// </summary>
        /// <param name="host">
        /// The host name.
        /// </param>
        /// <param name="port">
        /// The port number.
        /// </param>
        /// <param name="databaseName">
        /// The database name.
        /// </param>
        /// <param name="settings">
        /// The connection settings.
        /// </param>
        public HanaSession(string host, int port, string databaseName, HanaConnectionSettings settings)
        {
            this.settings = settings;
            this.host = host;
            this.port = port;
            SetDatabaseName(databaseName);
        }

        /// <summary>
        /// Sets the schema.
        /// </summary>
        /// <param name="schema">
        /// The schema.
        /// </param>
        public void SetSchema(string schema)
        {
            this.schema = schema;
        }

        /// <summary>
        /// Sets the logger.
        /// </summary>
        /// <param name="logger">
        /// The logger.
        /// </param>
        public void SetLogger(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Sets the database name.
        /// </summary>
        /// <param name="s">
        /// The database name.
        /// </param>
        public void SetDatabaseName(string s)
        {
            // Null stays null; for example, "abc" is stored as "ABC".
            databaseName = s == null ? null : s.ToUpper();
        }

        /// <summary>
        /// Returns the next packet sequence.
        /// </summary>
        /// <returns>
        /// The packet sequence.
        /// </returns>
        public int NextSequenceNumber()
        {
            int dwSequence;
            // The lock keeps concurrent callers from getting the same number; post-increment makes
            // the first number 0.
            lock (syncRoot)
            {
                dwSequence = sequenceNumber++;
            }

            return dwSequence;
        }

        /// <summary>
        /// Connects to the HANA server.
        /// </summary>
        public void Connect()
        {
            // Every Connect builds a new connection object from the current host, port and
            // settings.
            this.CreateConnection();

            if (!connection.b())
            {
                connection.l(logger);

                if (logger != null)
                {
                    logger.Log(LogLevel.Debug, string.Empty, "Connecting to {0}:{1}", new string[]
                    {
                        this.host, string.Empty + this.port
                    });
                }

                connection.x(true);
                if (settings.UseSsh)
                {
                    connection.f();
                }

                if (connection.b())
                {
                    if (logger != null)
                    {
                        logger.Log(LogLevel.Debug, string.Empty, "Connected with {0}:{1}", new string[]
                        {
                            this.host, string.Empty + this.port
                        });
                    }
                }
                else
                {
                    // Raised when the connection is still not established after setup; the message
                    // names host and port.
                    throw ErrorMessages.CreateException("HanaSession", "Unable to connect with {0}:{1}.", this.host, string.Empty + this.port);
                }
            }

            // The router must exist before SendInitRequest, which sends through it.
            router = new ReplyRouter(connection, this);

            // The init exchange uses its own reply buffer; the main receiver, sized by
            // MaxPacketSize, is registered only afterwards.
            this.SendInitRequest();

            replyReceiver = new ReplyReceiver(this.settings.MaxPacketSize);
			connection.Q(replyReceiver);
        }

        /// <summary>
        /// Returns the reply router.
        /// </summary>
        /// <returns>
        /// The reply router.
        /// </returns>
        public ReplyRouter GetProtocolSession()
        {
            return router;
        }

        /// <summary>
        /// Disconnects from the HANA server.
        /// </summary>
        public void Disconnect()
        {
            // Does nothing when no connection has been created.
            if (connection != null && connection.b())
            {
                connection.R();
            }
        }

        /// <summary>
        /// Returns the database name.
        /// </summary>
        /// <returns>
        /// The database name.
        /// </returns>
        public string GetDatabaseName()
        {
            return databaseName;
        }

        /// <summary>
        /// Sets the last transaction ID.
        /// </summary>
        /// <param name="transactionId">
        /// The transaction ID.
        /// </param>
        public void SetLastTransactionId(long transactionId)
        {
            lastTransactionId = transactionId;
        }

        /// <summary>
        /// Gets whether auto commit is enabled.
        /// </summary>
        /// <returns>
        /// Whether auto commit is enabled.
        /// </returns>
        public bool IsAutoCommit()
        {
            return autoCommit;
        }

        /// <summary>
        /// Sets whether auto commit is enabled.
        /// </summary>
        /// <param name="enabled">
        /// Whether auto commit is enabled.
        /// </param>
        public void SetAutoCommit(bool enabled)
        {
            autoCommit = enabled;
        }

        /// <summary>
        /// Sets the session ID.
        /// </summary>
        /// <param name="id">
        /// The session ID.
        /// </param>
        public void SetSessionId(byte[] id)
        {
            sessionId = id;
        }

        /// <summary>
        /// Gets the session ID.
        /// </summary>
        /// <returns>
        /// The session ID.
        /// </returns>
        public byte[] GetSessionId()
        {
            return sessionId;
        }

        /// <summary>
        /// Returns the last transaction ID.
        /// </summary>
        /// <returns>
        /// The last transaction ID.
        /// </returns>
        public long GetLastTransactionId()
        {
            return lastTransactionId;
        }

        /// <summary>
        /// Returns the schema.
        /// </summary>
        /// <returns>
        /// The schema.
        /// </returns>
        public string GetCurrentSchema()
        {
            return schema;
        }

        /// <summary>
        /// Returns the session variables.
        /// </summary>
        /// <returns>
        /// The session variables.
        /// </returns>
        public ItemList3<string> GetSearchPath()
        {
            // Returns the settings' list itself, so changes made through it reach every later
            // request.
            return settings.SessionVariables;
        }

        /// <summary>
        /// Returns the connection settings.
        /// </summary>
        /// <returns>
        /// The connection settings.
        /// </returns>
        public HanaConnectionSettings GetSettings()
        {
            return settings;
        }

        /// <summary>
        /// Returns the logger.
        /// </summary>
        /// <returns>
        /// The logger.
        /// </returns>
        public ILogger GetLogger()
        {
            return logger;
        }

        /// <summary>
        /// Borrows a buffer from the pool.
        /// </summary>
        /// <returns>
        /// The buffer.
        /// </returns>
        public RequestBuffer AcquireBuffer()
        {
            // The pool is guarded by this object's lock and hands out the most recently returned
            // buffer first.
            lock (this)
            {
                if (bufferPool.i() > 0)
                {
                    return bufferPool.m(bufferPool.i() - 1);
                }
            }

            // At most two buffers are allocated, each MaxPacketSize bytes; further requests wait
            // for one to come back.
            if (bufferCount < 2)
            {
                bufferCount++;
                return new RequestBuffer(new byte[settings.MaxPacketSize]);
            }
            
            // Polls once a second; the loop ends only when a buffer is returned to the pool.
            while (true)
            {
                System.Threading.Thread.Sleep(1000);
                lock (this)
                {
                    if (bufferPool.i() > 0)
                    {
                        return bufferPool.m(bufferPool.i() - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a buffer to the pool.
        /// </summary>
        /// <param name="buffer">
        /// The buffer.
        /// </param>
        public void ReleaseBuffer(RequestBuffer buffer)
        {
            lock (this)
            {
                // An IOException from Clear is ignored, and the buffer still goes back to the
                // pool.
                try
                {
                    buffer.Clear();
                }
                catch (System.IO.IOException)
                {
                }

                bufferPool.Add(buffer);
            }
        }

        /// <summary>
        /// Sets the underlying connection.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        public void SetDataConnection(EvdeFen.Sql.IDataConnection connection)
        {
            dataConnection = connection;
        }

        /// <summary>
        /// Creates and configures the connection to the HANA server.
        /// </summary>
        private void CreateConnection()
        {
            connection = new MessageSender(host, port);

            if (dataConnection != null)
            {
                connection.U(dataConnection);
            }

            connection.m(false);

            // A timeout of zero or less leaves the connection's own setting in place.
            if (settings.Timeout > 0)
            {
                connection.r(settings.Timeout);
            }
            
            connection.E("ReduceMemoryAllocation=true");

			if (settings.UseSsl)
			{
				// The client certificate is configured only when one is given; the server
				// certificate and mode are set whenever SSL is on.
				if (!StringUtil.aYV(settings.SslClientCert))
				{
					connection.I(settings.SslClientCertType, settings.SslClientCert, settings.SslClientCertPassword, settings.SslClientCertSubject);
				}

				connection.O(settings.SslServerCert);
                connection.T("AUTOMATIC");
            }
            else
            {
                connection.T("NONE");
            }

            if (settings.UseSsh)
            {
                connection.K(true);
                connection.a(settings.SshServer);
                connection.P(settings.SshPort);
                connection.W(settings.SshUser);

                if (StringUtil.aYV(settings.SshAuthMode) || StringUtil.SD("Password", settings.SshAuthMode))
                {
                    connection.G(settings.SshPassword);
                }

                connection.C(settings.SshServerFingerprint);

                // A verbosity of 5 or more also logs SSH packets.
                if (settings.Verbosity >= 5)
                {
                    connection.E("LogSSHPackets=true");
                }

                if (!StringUtil.aYV(settings.SshClientCert) && StringUtil.SD("PUBLIC_KEY", settings.SshAuthMode))
                {
                    connection.x(settings.SshClientCertType, settings.SshClientCert, settings.SshClientCertPassword, settings.SshClientCertSubject);
                }

                if (!StringUtil.aYV(settings.SshAuthMode))
                {
                    connection.f(settings.SshAuthMode);
                }
            }

            if (!StringUtil.aYV(settings.FirewallServer))
            {
                connection.I(settings.FirewallServer);
                connection.J(settings.FirewallPort);

                if (!StringUtil.aYV(settings.FirewallUser))
                {
                    connection.Y(settings.FirewallUser);
                    connection.B(settings.FirewallPassword);
                }

                string type = this.settings.FirewallType;

                // The types none, tunnel, socks4 and socks5 map to 0 through 3; any other value
                // sets nothing.
                if (StringHelper2.q(type, "none"))
                {
                    connection.N(0);
                }
                else if (StringHelper2.q(type, "tunnel"))
                {
                    connection.N(1);
                }
                else if (StringHelper2.q(type, "socks4"))
                {
                    connection.N(2);
                }
                else if (StringHelper2.q(type, "socks5"))
                {
                    connection.N(3);
                }
            }

            // The schema must already be set when Connect runs, which is why FollowRedirects sets
            // it first.
            connection.mu(this.schema);
        }

        /// <summary>
        /// Sends an init packet to the HANA server.
        /// </summary>
        private void SendInitRequest()
        {
            ByteBufferWriter writer = new ByteBufferWriter();
            // The init packet bytes are sent exactly as they stand.
            writer.ar(new byte[]
            {
                255, 255, 255, 255, 4, 0, 20, 4, 0, 1, 0, 1, 1, 1
            });

            BlockingPacketBuffer initReply = new BlockingPacketBuffer();
            // The reply buffer is registered before sending, so the init reply cannot arrive
            // unobserved.
            connection.Q(initReply);

            this.router.Send(writer.GetBytes());
            // Blocks for the init reply, bounded by the configured timeout.
            initReply.Read(8, this.settings.Timeout);
        }

        /// <summary>   Query if this object is open. </summary>
        ///
        /// <returns>   True if open, false if not. </returns>
        public bool IsConnected()
        {
            return connection != null && connection.b();
        }

        /// <summary>
        /// Creates a reply stream.
        /// </summary>
        /// <param name="count">
        /// The size of the stream.
        /// </param>
        /// <returns>
        /// The reply stream.
        /// </returns>
        public ReplyStream CreateReplyStream(int count)
        {
            // The receiver exists only after Connect; calling this earlier throws
            // NullReferenceException.
            return replyReceiver.CreateStream(count);
        }
    }
}
