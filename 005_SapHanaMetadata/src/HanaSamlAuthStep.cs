namespace SapHana.Metadata
{
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of a SAML authenticator object.
    /// </summary>
    internal sealed class HanaSamlAuthStep : HanaAuthenticationStep
    {
        /// <summary>
        /// The data connection.
        /// </summary>
        private readonly DataConnection connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaSamlAuthStep"/> class.
        /// </summary>
        /// <param name="settings">
        /// The connection settings.
        /// </param>
        /// <param name="connection">
        /// The data connection.
        /// </param>
        public HanaSamlAuthStep(HanaConnectionSettings settings, DataConnection connection) : base(settings)
        {
            // The same connection supplies both the authenticator and the logger.
            this.connection = connection;
        }

        /// <summary>
        /// Executes the authentication.
        /// </summary>
        internal override void RunAuthentication()
        {
            // A new authenticator is created on every run; nothing is cached between runs.
            OktaAuthenticator authenticator = new OktaAuthenticator(this.connection);

            EvdeFen.Sql.ILogger logger = this.connection.GetLogger();
            if (logger != null)
            {
                authenticator.GetAssertion(null);
                logger.Log(LogLevel.Debug, string.Empty, "OKTA SAML Assertion received.");
            }
        }

        /// <summary>
        /// Returns the session.
        /// </summary>
        /// <returns>
        /// The session.
        /// </returns>
        public override HanaSession GetSession()
        {
            // This step creates no session, so callers of GetSession get null.
            return null;
        }
    }
}
