using System.Collections.Generic;

namespace SapHana.Metadata
{
    /// <summary>
    /// The first authentication step (part kind 33). The request holds the user name, then for each
    /// offered method its name and its client challenge. The reply names the method the server
    /// chose with its challenge, which goes to that method's ReadServerChallenge.
    /// </summary>
    internal sealed class AuthMethodListPart : Part
    {
        private readonly string user;
        private readonly IndexMap<string, HanaAuthMethod> methods;

        public AuthMethodListPart(BinaryReaderBase reader, IndexMap<string, HanaAuthMethod> methods) : base(33, reader)
        {
            this.methods = methods;
        }

        public AuthMethodListPart(PacketWriter writer, string user, string password, IndexMap<string, HanaAuthMethod> methods) : base(33, writer)
        {
            this.user = user;
            this.methods = methods;
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            List<byte[]> fields = ReadFields(body);
            for (int index = 0; index + 1 < fields.Count; index += 2)
            {
                HanaAuthMethod method = methods == null ? null : methods.i(System.Text.Encoding.UTF8.GetString(fields[index]));
                if (method != null)
                {
                    method.ReadServerChallenge(Open(fields[index + 1]));
                }
            }
        }

        public override void WriteBody()
        {
            List<byte[]> fields = new List<byte[]>();
            fields.Add(Utf8(user));
            foreach (KeyValuePair<string, HanaAuthMethod> entry in methods)
            {
                fields.Add(Utf8(entry.Key));
                fields.Add(entry.Value.CreateClientProof(null));
            }
            WriteFields(fields.ToArray());
        }
    }
}
