/*
 * Connects a coder input index to an output index; ReadFolder fills these.
 */
using System.Runtime.CompilerServices;
using SapHana.Metadata;

namespace SapHana.Metadata
{
    internal sealed class BindPair
    {
        internal int InIndex;
        internal int OutIndex;
        public BindPair()
        {
        }
    }
}
