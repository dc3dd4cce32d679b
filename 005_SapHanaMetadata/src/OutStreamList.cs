/*
 * Typed view over the inherited e storage, casting each entry to TempFileBuffer on access.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
    internal sealed class OutStreamList : IOutStreamSetup
    {
        public TempFileBuffer GetOutStreamAt(int index)
        {
            return (TempFileBuffer) this.e[index];
        }

        public OutStreamList()
        {
        }
    }
}
