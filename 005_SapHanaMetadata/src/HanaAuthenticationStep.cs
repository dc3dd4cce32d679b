namespace SapHana.Metadata
{
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of an authenticator object.
    /// </summary>
    internal abstract class HanaAuthenticationStep
    {
        /// <summary>
        /// The connection settings.
        /// </summary>
        protected internal readonly HanaConnectionSettings settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaAuthenticationStep"/> class.
        /// </summary>
        /// <param name="settings">
        /// The connection settings.
        /// </param>
        protected internal HanaAuthenticationStep(HanaConnectionSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Redirects to another HANA server node if necessary.
        /// </summary>
        /// <param name="session">
        /// The initial session.
        /// </param>
        /// <returns>
        /// The actual session.
        /// </returns>
        protected internal HanaSession FollowRedirects(HanaSession session)
        {
            // When StringUtil.aYV accepts the database name, no routing request is sent and the
            // same session is returned without a round trip.
            if (StringUtil.aYV(session.GetDatabaseName()))
            {
                return session;
            }

            // The pooled buffer goes back to the session as soon as Route returns, before the
            // reply is parsed.
            RequestBuffer protocolResources = session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(session, protocolResources);

            ArchiveWriter2 request = builder.AddPart(82);
            request.AddText(session.GetDatabaseName());
            request.Finish();
            builder.Finish();

            IPacketReader reply = session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            session.ReleaseBuffer(protocolResources);

            PacketReader reader = new PacketReader(reply);
            reader.ReadToRowsPart();

            // The first part of the first header must be a ClientInfoPart; any other part kind
            // there ends in an InvalidCastException.
            ClientInfoPart connectInfo = (ClientInfoPart)reader.Headers.Mr(0).Parts.Mr(0);
            // An enabled reply keeps the current session, taking its transaction ID from the
            // packet hash and consuming the rest of the reply.
            if (connectInfo.GetEnabled())
            {
                session.SetLastTransactionId(reader.GetPacketHash().L);
                reader.SkipRemaining();
                return session;
            }

            // The old session is disconnected before the new one is opened, so at most one of them
            // holds a connection.
            session.Disconnect();

            EvdeFen.Sql.ILogger logger = session.GetLogger();
            if (logger != null)
            {
                logger.Log(LogLevel.Info, string.Empty, "Redirect to {0}:{1}, Database: {2}.", new string[]
                {
                    connectInfo.GetClientValue(), "" + connectInfo.ReadField(), connectInfo.GetKind()
                });
            }

            // The logger and schema are copied before Connect, because CreateConnection hands the
            // schema to the new connection.
            HanaSession newSession = new HanaSession(connectInfo.GetClientValue(), connectInfo.ReadField(), connectInfo.GetKind(), this.settings);

            newSession.SetLogger(session.GetLogger());
            newSession.SetSchema(session.GetCurrentSchema());
            newSession.Connect();

            // Each hop is a recursive call that repeats the routing request on the new node until
            // one answers enabled.
            return this.FollowRedirects(newSession);
        }

        /// <summary>
        /// Executes the authentication.
        /// </summary>
        internal abstract void RunAuthentication();

        /// <summary>
        /// Returns the session.
        /// </summary>
        /// <returns>
        /// The session.
        /// </returns>
        public abstract HanaSession GetSession();
    }
}
