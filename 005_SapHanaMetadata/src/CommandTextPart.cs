namespace SapHana.Metadata
{
    /// <summary>The SQL text of a request (part kind 3), one argument, encoded as ValueCodec writes text.</summary>
    internal sealed class CommandTextPart : Part
    {
        private readonly string text;

        public CommandTextPart(PacketWriter writer, string text) : base(3, writer)
        {
            this.text = text;
        }

        public override void WriteBody()
        {
            ValueCodec.WriteUtf8String(writer, text);
            argumentCount = 1;
        }
    }
}
