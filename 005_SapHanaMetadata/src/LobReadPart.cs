namespace SapHana.Metadata
{
    /// <summary>The reply to a large-object read (part kind 18); nothing reads it, so ReadBody only moves past it.</summary>
    internal sealed class LobReadPart : Part
    {
        public LobReadPart(BinaryReaderBase reader) : base(18, reader)
        {
        }
    }
}
