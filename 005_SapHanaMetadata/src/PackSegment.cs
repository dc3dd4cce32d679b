/*
 * Offset, size and pack digest value of one packed byte range.
 */
namespace SapHana.Metadata
{
    internal sealed class PackSegment
    {
        internal long Offset;
        internal long Size;
        internal int StreamIndex;

        public PackSegment()
        {
        }
    }
}
