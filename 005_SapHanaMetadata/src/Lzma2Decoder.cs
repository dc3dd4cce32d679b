/*
 * Decodes an LZMA2 stream from the input to the output in 1 MiB chunks, with a dictionary size
 * derived from a single property byte. The stream setters keep the read and write views that Code
 * uses.
 */
using System.IO;

namespace SapHana.Metadata
{
    internal sealed class Lzma2Decoder : Coder
    {
        private ContentStream input;
        private ContentStream output;
        private byte[] properties;

        public Lzma2Decoder() : base(33)
        {
        }

        public override void Code()
        {
            try
            {
                // Only exactly one property byte with a value from 0 to 37 is accepted.
                if (this.properties.Length != 1 || (this.properties[0] & 255) > 37)
                {
                    throw new LzmaException("Unsupported LZMA2 properties");
                }
                // The dictionary size is (2 | low bit) shifted left by (p >> 1) + 11. For example,
                // p 0 gives 2 << 11 = 4096, p 16 gives 2 << 19 = 1 MiB, p 17 gives 3 << 19 = 1.5
                // MiB, and p 37 gives 3 << 29, which still fits in an int.
                int num = 2 | this.properties[0] & 1;
                int num2 = num << (this.properties[0] >> 1) + 11;
                Lzma2DecodeStream decoder = new Lzma2DecodeStream(this.input, num2);
                int num3 = 1048576;
                byte[] array = new byte[num3];
                while (true)
                {
                    int num4 = decoder.m(array, 0, num3);
                    if (num4 <= 0)
                    {
                        break;
                    }
                    this.output.Yh(array, 0, num4);
                }
                this.output.kE();
            }
            catch (IOException ex)
            {
                throw new ArchiveException(ex);
            }
        }

        public override void SetProperties(byte[] data)
        {
            this.properties = data;
        }

        /// <summary>
        /// Besides the base registration, keeps a read view of the stream for Code.
        /// </summary>
        public override void SetInStream(int index, IInputStream stream)
        {
            base.SetInStream(index, stream);
            this.input = stream.AsReadStream();
        }

        public override void SetOutStream(int index, IOutputStream stream)
        {
            base.SetOutStream(index, stream);
            this.output = stream.AsWriteStream();
        }
    }
}
