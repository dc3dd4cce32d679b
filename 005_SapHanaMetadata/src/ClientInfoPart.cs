using System.Collections.Generic;

namespace SapHana.Metadata
{
    /// <summary>
    /// Where a database lives (part kind 67), as options. The request names the database (option
    /// 1, a string). The reply tells whether this connection already serves it (GetEnabled, option
    /// 4), and else its host (GetClientValue, option 2), port (ReadField, option 3) and name
    /// (GetKind, option 1).
    /// </summary>
    internal sealed class ClientInfoPart : Part
    {
        private readonly string databaseName;
        private Dictionary<int, object> options = new Dictionary<int, object>();

        public ClientInfoPart(BinaryReaderBase reader) : base(67, reader)
        {
        }

        public ClientInfoPart(string databaseName, PacketWriter writer) : base(67, writer)
        {
            this.databaseName = databaseName;
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            options = ReadOptions(body, argumentCount);
        }

        public override void WriteBody()
        {
            WriteOption(1, 29, databaseName);
        }

        public bool GetEnabled()
        {
            object value;
            return options.TryGetValue(4, out value) && value is bool && (bool)value;
        }

        public string GetClientValue()
        {
            object value;
            return options.TryGetValue(2, out value) ? value as string : null;
        }

        public int ReadField()
        {
            object value;
            return options.TryGetValue(3, out value) && value is int ? (int)value : 0;
        }

        public new string GetKind()
        {
            object value;
            return options.TryGetValue(1, out value) ? value as string : null;
        }
    }
}
