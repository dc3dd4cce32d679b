namespace SapHana.Metadata
{
    /// <summary>
    /// The parameters of a prepared statement (part kind 47). Each takes 16 bytes: options, type
    /// code, direction, a filler byte, the 32-bit offset of its name, 16-bit length and fraction and
    /// 4 filler bytes; the names follow, each a length byte and the text, the offsets counted from
    /// the start of the names (-1 for none).
    /// </summary>
    internal sealed class ColumnDescriptorsPart : Part
    {
        private ParameterInfo[] columns = new ParameterInfo[0];

        public ColumnDescriptorsPart(BinaryReaderBase reader) : base(47, reader)
        {
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            int count = System.Math.Max(0, System.Math.Min(argumentCount, buffer.Length / 16));
            int names = count * 16;
            columns = new ParameterInfo[count];
            for (int index = 0; index < count; index++)
            {
                int entry = index * 16;
                ParameterInfo parameter = new ParameterInfo();
                parameter.dataType = buffer[entry + 1];
                parameter.parameterName = FieldDescriptorsPart.ReadName(buffer, names, BinaryReaderBase.GetInt32LE(buffer, entry + 4));
                columns[index] = parameter;
            }
        }

        public ParameterInfo[] GetColumns()
        {
            return columns;
        }
    }
}
