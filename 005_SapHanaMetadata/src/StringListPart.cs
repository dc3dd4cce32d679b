namespace SapHana.Metadata
{
    /// <summary>
    /// The session variables sent with a statement (part kind 57): the list alternates names and
    /// values, each written with a length indicator; one argument per pair.
    /// </summary>
    internal sealed class StringListPart : Part
    {
        private readonly ItemList3<string> values;

        public StringListPart(PacketWriter writer, ItemList3<string> values) : base(57, writer)
        {
            this.values = values;
        }

        public override void WriteBody()
        {
            foreach (string value in values)
            {
                ValueCodec.WriteStringWithLength(writer, value ?? "");
            }
            argumentCount = values.Count / 2;
        }
    }
}
