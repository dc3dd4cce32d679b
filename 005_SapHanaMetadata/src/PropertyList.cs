/*
 * Typed view over the inherited e storage, casting each entry to CoderBinding on access.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
    internal sealed class PropertyList : IOutStreamSetup
    {
        public CoderBinding GetPropertyAt(int index)
        {
            return (CoderBinding) this.e[index];
        }

        public PropertyList()
        {
        }
    }
}
