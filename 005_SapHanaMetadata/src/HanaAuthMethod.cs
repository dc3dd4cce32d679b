namespace SapHana.Metadata
{
    /// <summary>
    /// Provides an abstraction of an authentication method.
    /// </summary>
    internal abstract class HanaAuthMethod
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HanaAuthMethod"/> class.
        /// </summary>
        protected HanaAuthMethod()
        {
        }

        /// <summary>
        /// Calculates the client challenge.
        /// </summary>
        /// <param name="serverChallenge">
        /// The server challenge.
        /// </param>
        /// <returns>
        /// The client challenge.
        /// </returns>
        internal abstract byte[] CreateClientProof(byte[] serverChallenge);

        /// <summary>
        /// Sets the accepted parameters from the server.
        /// </summary>
        internal abstract void ReadServerChallenge(IPacketReader reply);

        /// <summary>
        /// Returns the method name.
        /// </summary>
        /// <returns>
        /// The method name.
        /// </returns>
        internal abstract string GetMethodName();

        /// <summary>
        /// Calculates the client proof for the password.
        /// </summary>
        /// <param name="password">
        /// The password.
        /// </param>
        /// <returns>
        /// The client proof.
        /// </returns>
        internal abstract byte[] CreateInitialResponse(string password);

        /// <summary>
        /// Returns the server challenge.
        /// </summary>
        /// <returns>
        /// The server challenge.
        /// </returns>
        internal abstract byte[] GetServerSignature();
    }
}
