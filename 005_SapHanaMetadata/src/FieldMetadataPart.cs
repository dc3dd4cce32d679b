using System.Collections.Generic;

namespace SapHana.Metadata
{
    /// <summary>
    /// The connect options (part kind 42). AddField collects options (id, value type code, value)
    /// and WriteBody writes them in that order. Nothing reads the server's answer, so ReadBody only
    /// moves past it.
    /// </summary>
    internal sealed class FieldMetadataPart : Part
    {
        private readonly List<object[]> fields = new List<object[]>();

        public FieldMetadataPart(BinaryReaderBase reader) : base(42, reader)
        {
        }

        public FieldMetadataPart(PacketWriter writer) : base(42, writer)
        {
        }

        public void AddField(int id, int type, object value)
        {
            fields.Add(new object[] { id, type, value });
        }

        public override void WriteBody()
        {
            foreach (object[] field in fields)
            {
                WriteOption((int)field[0], (int)field[1], field[2]);
            }
        }
    }
}
