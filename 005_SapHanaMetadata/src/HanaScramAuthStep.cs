/*
 * Authenticates a HANA session with a SCRAM exchange made of two requests. RunAuthentication first
 * follows redirects, which may swap in a new session, then sends an initial request that offers
 * two methods, plain SCRAM-SHA-256 and the PBKDF2 variant. It then sends a final request built
 * with the method that received a server challenge. The methods map is filled by
 * SendInitialRequest and read by SendFinalRequest, so those two must run in that order on one
 * instance.
 */
namespace SapHana.Metadata
{
    using EvdeFen.Sql;

    
    /// <summary>
    /// Provides an abstraction of an SCRAM-SHA-256 authenticator object.
    /// </summary>
    internal sealed class HanaScramAuthStep : HanaAuthenticationStep
    {
        /// <summary>
        /// The session.
        /// </summary>
        private HanaSession session;

        /// <summary>
        /// The candidate authentication methods.
        /// </summary>
        private readonly IndexMap<string, HanaAuthMethod> methods = new IndexMap<string, HanaAuthMethod>();

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaScramAuthStep"/> class.
        /// </summary>
        public HanaScramAuthStep(HanaSession session, HanaConnectionSettings settings) : base(settings)
        {
            this.session = session;
        }

        /// <summary>
        /// Executes the authentication.
        /// </summary>
        internal override void RunAuthentication()
        {
            // FollowRedirects may disconnect the given session and return a newly connected one,
            // so it must run before any authentication request; both later steps use this.session.
            this.session = this.FollowRedirects(this.session);
            this.SendInitialRequest();
            this.SendFinalRequest();
        }

        /// <summary>
        /// Returns the session.
        /// </summary>
        /// <returns>
        /// The session.
        /// </returns>

        public override HanaSession GetSession()
        {
            // After RunAuthentication this may be a different session from the one passed to the
            // constructor.
            return this.session;
        }

        /// <summary>
        /// Runs the client challenge.
        /// </summary>
        private void SendInitialRequest()
        {
            // SCRAM-SHA-256
            HanaAuthMethod method = new HanaScramSha256Method();

            // SCRAM-SHA-256 with PBKDF2
            HanaAuthMethod method2 = new HanaScramSha256Method(true);
            
            // Both methods are keyed by their names, "SCRAMSHA256" and "SCRAMPBKDF2SHA256", so
            // neither entry overwrites the other.
            this.methods.v(method.GetMethodName(), method);
            this.methods.v(method2.GetMethodName(), method2);

            RequestBuffer protocolResources = this.session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(this.session, protocolResources);
            
            ArchiveWriter2 request = builder.AddPart(65);
            request.AddMapping(this.settings.User, this.settings.Password, this.methods);
            request.Finish();
            builder.Finish();

            IPacketReader reply = this.session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            // The buffer goes back to the pool at once; HanaSession creates at most two buffers,
            // and AcquireBuffer otherwise blocks until one is returned.
            this.session.ReleaseBuffer(protocolResources);
            
            PacketReader reader = new PacketReader(reply);
            reader.SetStatementMap(this.methods);

            // The empty body only drains every part of the reply through the reader, which has the
            // methods map.
            do
            {
            }
            while (reader.ReadNextPart());

            reader.SkipRemaining();

            // If neither method holds a server signature after the reply is read, authentication
            // cannot continue.
            if (method.GetServerSignature() == null && method2.GetServerSignature() == null)
            {
                throw ErrorMessages.CreateException(null, "The wrong server challenger has been received.", new object[]{});
            }
        }

        /// <summary>
        /// Runs the client proof.
        /// </summary>
        private void SendFinalRequest()
        {
            RequestBuffer protocolResources = this.session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(this.session, protocolResources);

            ArchiveWriter2 request = builder.AddPart(66);
            HanaAuthMethod method = null;

            // Use the first method for which the server has sent a challenge.
            foreach (HanaAuthMethod value in this.methods.Values)
            {
                // SendInitialRequest throws unless some method has a signature, so method is not
                // null after this loop.
                if (value.GetServerSignature() != null)
                {
                    method = value;
                    break;
                }
            }

            request.AddTypedPair(this.settings.User, this.settings.Password, method);
            request.AddHeader(this.settings);
            request.Finish();
            builder.Finish();

            IPacketReader reply = this.session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            this.session.ReleaseBuffer(protocolResources);
            
            PacketReader reader = new PacketReader(reply);
            reader.SetStatementContext(method);

            reader.ReadToRowsPart();
            // Stores the transaction ID from the reply, just as FollowRedirects does when no
            // redirect is needed.
            this.session.SetLastTransactionId(reader.GetPacketHash().L);
            reader.SkipRemaining();
        }
    }
}
