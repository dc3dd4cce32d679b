namespace SapHana.Metadata
{
    /// <summary>
    /// The final authentication step (part kind 33). The request holds the user name, the chosen
    /// method's name and its proof for the password. Nothing reads the reply (the method name and
    /// the server's proof), so ReadBody only moves past it.
    /// </summary>
    internal sealed class AuthStartPart : Part
    {
        private readonly HanaAuthMethod method;
        private readonly string user;
        private readonly string password;

        public AuthStartPart(BinaryReaderBase reader, HanaAuthMethod method) : base(33, reader)
        {
            this.method = method;
        }

        public AuthStartPart(PacketWriter writer, string user, string password, HanaAuthMethod method) : base(33, writer)
        {
            this.user = user;
            this.password = password;
            this.method = method;
        }

        public override void WriteBody()
        {
            WriteFields(Utf8(user), Utf8(method.GetMethodName()), method.CreateInitialResponse(password));
        }
    }
}
