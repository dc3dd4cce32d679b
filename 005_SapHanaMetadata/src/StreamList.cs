/*
 * Typed view over the inherited e storage, casting each entry to IInputStream on access.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
    internal sealed class StreamList : IOutStreamSetup
    {
        public IInputStream GetStreamAt(int index)
        {
            return (IInputStream) this.e[index];
        }

        public StreamList()
        {
        }
    }
}
