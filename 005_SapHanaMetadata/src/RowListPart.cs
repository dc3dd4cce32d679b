namespace SapHana.Metadata
{
    /// <summary>The transaction flags of a reply (part kind 64); nothing reads them, so ReadBody only moves past them.</summary>
    internal sealed class RowListPart : Part
    {
        public RowListPart(BinaryReaderBase reader) : base(64, reader)
        {
        }
    }
}
