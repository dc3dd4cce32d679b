/*
 * Runs a block filter from input stream 0 to output stream 0 through a 131072-byte work buffer;
 * the method ids MethodNameLookup names BCJ and Delta select the x86 converter and the delta
 * filter. Code creates the filter, applies stored properties when decoding, then Process reads,
 * filters and writes in rounds. A filter may process fewer bytes than it was given, and the
 * unprocessed tail is moved to the buffer start and joined with the next read. GetProperties
 * returns the filter's own properties once a filter exists, otherwise the bytes last set.
 */
namespace SapHana.Metadata
{
    internal sealed class FilterCoder : Coder
    {
        /// <summary>
        /// Property bytes from SetProperties; they reach the filter only when decoding.
        /// </summary>
        private byte[] properties = new byte[0];
        private byte[] buffer;
        private bool hasLimit;
        /// <summary>
        /// limit caps the total output when hasLimit is set, and written counts the bytes sent so
        /// far; Code passes 0, which means no cap.
        /// </summary>
        private long limit;
        private long written;
        private FilterBase filter;
        private bool encode;

        public FilterCoder(bool encode, long methodId) : this(encode, CoderInfo.Create(methodId))
        {
        }

        public FilterCoder(bool encode, CoderInfo info) : base(info)
        {
            buffer = new byte[131072];
            this.encode = encode;
        }

        private void ResetFilter()
        {
            written = 0L;
            hasLimit = false;
            filter.Reset();
        }

        /// <summary>
        /// When encoding, no properties are applied, so the filter keeps its defaults and
        /// GetProperties later reports them.
        /// </summary>
        private void CreateFilter()
        {
            long methodId = base.GetInfo().methodId;
            if (methodId == 50528515L)
            {
                filter = new X86BranchConverter();
            }
            else if (methodId == 3L)
            {
                filter = new DeltaFilter();
            }
            if (!encode && filter != null)
            {
                filter.SetCoderProperties(properties);
            }
        }

        public override void Code()
        {
            CreateFilter();
            Process(0L);
        }

        /// <summary>
        /// Writes count bytes from the buffer start, trimmed to what remains under the cap if one
        /// is set. For example, with limit 100, written 90 and count 50, only 10 bytes are written.
        /// </summary>
        private void WriteChunk(IOutputStream output, int count)
        {
            if (hasLimit)
            {
                long num = limit - written;
                if (count > num)
                {
                    count = (int)num;
                }
            }
            WriteTo(output, buffer, 0, count);
            written += count;
        }

        private void WriteTo(IOutputStream output, byte[] data, int offset, int count)
        {
            output.Write(data, offset, count);
        }

        /// <summary>
        /// num is the number of carried-over bytes at the buffer start. Each round reads up to
        /// 131072 - num more bytes, filters num4 = carry + read bytes, writes the processed prefix
        /// and moves the rest to the front.
        /// </summary>
        private void Process(long size)
        {
            ResetFilter();
            int num = 0;
            hasLimit = (size != 0L);
            if (hasLimit)
            {
                limit = size;
            }
            while (!hasLimit || written < limit)
            {
                int num2 = 131072 - num;
                int num3 = this.inStreams.GetStreamAt(0).Read(buffer, num, num2);
                // A negative read result is treated as zero bytes read.
                if (num3 < 0)
                {
                    num3 = 0;
                }
                int num4 = num + num3;
                num = filter.Filter(buffer, num4, encode);
                // If the filter reports more bytes than it was given, the buffer is zero-filled up
                // to that count and filtered again.
                if (num > num4)
                {
                    while (num4 < num)
                    {
                        buffer[num4] = 0;
                        num4++;
                    }
                    num = filter.Filter(buffer, num4, encode);
                }
                IOutputStream output = outStreams.GetFolderAt(0);
                // When the filter processes nothing, the remaining bytes are written unfiltered
                // and the loop ends. This covers end of input (num4 is 0) and tails too short to
                // filter, such as the fewer than 5 bytes the x86 converter skips.
                if (num == 0)
                {
                    if (num4 == 0)
                    {
                        break;
                    }
                    WriteChunk(output, num4);
                    break;
                }
                else
                {
                    // Bytes num to num4 are the unprocessed tail; copying them to index 0 makes
                    // them the carry for the next read.
                    WriteChunk(output, num);
                    int num5 = 0;
                    while (num < num4)
                    {
                        buffer[num5++] = buffer[num++];
                    }
                    num = num5;
                }
            }
        }

        public override byte[] GetProperties()
        {
            if (filter != null)
            {
                return filter.GetCoderProperties();
            }
            return properties;
        }

        public override void SetProperties(byte[] data)
        {
            properties = data;
        }
    }
}
