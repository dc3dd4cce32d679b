namespace SapHana.Metadata
{
    /// <summary>
    /// The server's error or warning (part kind 6). Each entry holds a 32-bit error code, a 32-bit
    /// position, a 32-bit text length, a one-byte level (0 warning, 1 error, 2 fatal), a 5-character
    /// SQL state and the text, padded to 8 bytes; the first entry is kept. GetSize is its level and
    /// SkipPadding its text.
    /// </summary>
    internal sealed class SqlTextPart : Part
    {
        private int level;
        private string text = "";

        public SqlTextPart(BinaryReaderBase reader) : base(6, reader)
        {
        }

        protected override void Parse(ReplyStream body, byte[] buffer)
        {
            if (argumentCount < 1 || buffer.Length < 18)
            {
                return;
            }
            body.ReadInt32LE();
            body.ReadInt32LE();
            int length = body.ReadInt32LE();
            level = body.ReadByte();
            body.Skip(5);
            text = ValueCodec.DecodeUtf8(buffer, 18, System.Math.Min(length, buffer.Length - 18));
        }

        public new int GetSize()
        {
            return level;
        }

        public string SkipPadding()
        {
            return text;
        }
    }
}
