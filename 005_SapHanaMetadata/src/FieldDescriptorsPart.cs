namespace SapHana.Metadata
{
    /// <summary>
    /// The columns of a result set (part kind 48). Each takes 24 bytes: options (bit 2 nullable),
    /// type code, 16-bit fraction, 16-bit length, 2 filler bytes and the 32-bit offsets of the
    /// table, schema, column and display names; the names follow, each a length byte and the text,
    /// the offsets counted from the start of the names (-1 for none). Finish returns the columns.
    /// </summary>
    internal sealed class FieldDescriptorsPart : Part
    {
        private ColumnInfo2[] columns = new ColumnInfo2[0];

        public FieldDescriptorsPart(BinaryReaderBase reader) : base(48, reader)
        {
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            int count = System.Math.Max(0, System.Math.Min(argumentCount, buffer.Length / 24));
            int names = count * 24;
            columns = new ColumnInfo2[count];
            for (int index = 0; index < count; index++)
            {
                int entry = index * 24;
                ColumnInfo2 column = new ColumnInfo2();
                column.columnKind = buffer[entry];
                column.isNullable = (buffer[entry] & 2) != 0;
                column.typeId = buffer[entry + 1];
                column.scale = (short)BinaryReaderBase.GetUInt16LE(buffer, entry + 2);
                column.precision = (short)BinaryReaderBase.GetUInt16LE(buffer, entry + 4);
                column.tableName = ReadName(buffer, names, BinaryReaderBase.GetInt32LE(buffer, entry + 8));
                column.schemaName = ReadName(buffer, names, BinaryReaderBase.GetInt32LE(buffer, entry + 12));
                column.columnName = ReadName(buffer, names, BinaryReaderBase.GetInt32LE(buffer, entry + 16));
                column.aliasName = ReadName(buffer, names, BinaryReaderBase.GetInt32LE(buffer, entry + 20));
                columns[index] = column;
            }
        }

        public new ColumnInfo2[] Finish()
        {
            return columns;
        }

        internal static string ReadName(byte[] buffer, int names, int offset)
        {
            int position = names + offset;
            if (offset < 0 || position >= buffer.Length)
            {
                return null;
            }
            int length = buffer[position];
            return ValueCodec.DecodeUtf8(buffer, position + 1, System.Math.Min(length, buffer.Length - position - 1));
        }
    }
}
