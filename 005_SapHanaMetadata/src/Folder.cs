/*
 * Holds one folder's coder graph as parsed by ReadFolder and ReadUnpackInfo, plus what
 * ReadDatabase and PrepareFolderDecryption add later: pack segments, data file indices and built
 * Coder objects. The lookup helpers search BindPairs linearly and return -1 when no pair uses the
 * index. GetUnpackSize relies on that to find the unbound output stream.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
	internal sealed class Folder
    {
        internal CoderList Coders;
        internal int FirstPackStream;
        internal PackList FolderPackStreams;
        internal PropertyList ExtraProperties;
        internal IndexList FileIndices;
        internal NumberList UnpackSizes;
        internal bool HasCrc;
        internal int Crc;
        internal CoderInfoList CoderDescriptors;
        internal BindOffsetList BindPairs;
        internal IndexList PackStreamIndices;
        /// <summary>
        /// Sum of numOutStreams over the coder descriptors; ReadUnpackInfo reads this many unpack
        /// sizes.
        /// </summary>
        internal int GetTotalOutputSize()
        {
            int num = 0;
            for (int i = 0; i < this.CoderDescriptors.v(); i++)
            {
                num += this.CoderDescriptors.A(i).numOutStreams;
            }
            return num;
        }

        internal int FindBindPairForInStream(int inIndex)
        {
            for (int i = 0; i < this.BindPairs.v(); i++)
            {
                if (this.BindPairs.H(i).InIndex == inIndex)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Scans from the last output index down and returns the size of the first output that no
        /// bind pair consumes. Example: sizes [100, 40] with a pair on output 0 give 40. Returns 0
        /// when UnpackSizes.L() holds or every output is bound.
        /// </summary>
        internal long GetUnpackSize()
        {
            if (this.UnpackSizes.L())
            {
                return 0L;
            }
            for (int i = this.UnpackSizes.v() - 1; i >= 0; i--)
            {
                if (this.FindBindPairForOutStream(i) < 0)
                {
                    return this.UnpackSizes.C(i);
                }
            }
            return 0L;
        }

        internal int FindBindPairForOutStream(int outIndex)
        {
            for (int i = 0; i < this.BindPairs.v(); i++)
            {
                if (this.BindPairs.H(i).OutIndex == outIndex)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// True when a coder descriptor has method id 0x6F10701; a null descriptor list gives
        /// false.
        /// </summary>
        internal bool UsesAes()
        {
            if (this.CoderDescriptors != null && this.CoderDescriptors.v() > 0)
            {
                int num = this.CoderDescriptors.v();
                for (int i = 0; i < num; i++)
                {
                    if (this.CoderDescriptors.A(i).methodId == 0x6F10701L)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates every list up front so that parsing code can append without null checks.
        /// FirstPackStream, HasCrc and Crc keep their defaults until parsing sets them.
        /// </summary>
        public Folder()
        {
            this.Coders = new CoderList();
            this.FolderPackStreams = new PackList();
            this.ExtraProperties = new PropertyList();
            this.FileIndices = new IndexList();
            this.UnpackSizes = new NumberList();
            this.CoderDescriptors = new CoderInfoList();
            this.BindPairs = new BindOffsetList();
            this.PackStreamIndices = new IndexList();
        }
    }
}
