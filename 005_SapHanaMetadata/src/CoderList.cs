/*
 * Typed view over the inherited e storage, casting entries to Coder.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
    internal sealed class CoderList : IOutStreamSetup
    {
        public Coder GetCoderAt(int index)
        {
            return (Coder) this.e[index];
        }

        public CoderList()
        {
        }
    }
}
