namespace SapHana.Metadata
{
    /// <summary>
    /// The parameter rows of an execute request (part kind 32). SetValues gives the next row and
    /// each WriteBody appends it, every value written by ValueCodec with its parameter's type code;
    /// one argument per row. FitsInBuffer tells whether the row still fits the request buffer,
    /// leaving room for the padding.
    /// </summary>
    internal sealed class ParameterPart : Part
    {
        private readonly ParameterInfo[] parameters;
        private object[] values = new object[0];

        public ParameterPart(PacketWriter writer, ParameterInfo[] parameters) : base(32, writer)
        {
            this.parameters = parameters ?? new ParameterInfo[0];
        }

        public void SetValues(object[] values)
        {
            this.values = values ?? new object[0];
        }

        public bool FitsInBuffer(object[] row)
        {
            RequestBuffer buffer = writer as RequestBuffer;
            if (buffer == null)
            {
                return true;
            }
            int size = 0;
            for (int index = 0; index < parameters.Length; index++)
            {
                size += ValueCodec.GetValueSize(parameters[index].dataType, index < row.Length ? row[index] : null, writer);
            }
            return buffer.GetLength() + size + 8 <= buffer.GetCapacity();
        }

        public override void WriteBody()
        {
            if (parameters.Length == 0)
            {
                return;
            }
            for (int index = 0; index < parameters.Length; index++)
            {
                ValueCodec.WriteValue(parameters[index].dataType, index < values.Length ? values[index] : null, writer);
            }
            argumentCount++;
        }
    }
}
