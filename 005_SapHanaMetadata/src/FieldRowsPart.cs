namespace SapHana.Metadata
{
    /// <summary>The server's topology (part kind 15); nothing reads it, so ReadBody only moves past it.</summary>
    internal sealed class FieldRowsPart : Part
    {
        public FieldRowsPart(BinaryReaderBase reader) : base(15, reader)
        {
        }
    }
}
