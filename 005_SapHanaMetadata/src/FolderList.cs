/*
 * Typed view over the inherited e storage returning IOutputStream; ArchiveReader's
 * global::FolderList is a separate type.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
    internal sealed class FolderList : IOutStreamSetup
    {
        public IOutputStream GetFolderAt(int index)
        {
            return (IOutputStream) this.e[index];
        }

        public FolderList()
        {
        }
    }
}
