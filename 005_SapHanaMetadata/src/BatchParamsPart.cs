using System.Collections.Generic;

namespace SapHana.Metadata
{
    /// <summary>
    /// The statement context (part kind 39), as options. The server returns it with statements and
    /// the session sends option 1 back with later requests (AddBatchRow); GetFieldValue reads one
    /// option by id, null when absent.
    /// </summary>
    internal sealed class BatchParamsPart : Part
    {
        private Dictionary<int, object> options = new Dictionary<int, object>();

        public BatchParamsPart(BinaryReaderBase reader) : base(39, reader)
        {
        }

        public BatchParamsPart(PacketWriter writer) : base(39, writer)
        {
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            options = ReadOptions(body, argumentCount);
        }

        public object GetFieldValue(int id)
        {
            object value;
            return options.TryGetValue(id, out value) ? value : null;
        }

        public void AddBatchRow(byte[] row)
        {
            options[1] = row;
        }

        public override void WriteBody()
        {
            foreach (KeyValuePair<int, object> option in options)
            {
                WriteOption(option.Key, 33, option.Value);
            }
        }
    }
}
