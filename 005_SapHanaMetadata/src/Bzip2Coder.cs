/*
 * Runs bzip2 compression or decompression, chosen by the constructor flag, from input stream 0 to
 * output stream 0, moving data in 4096-byte chunks. IOExceptions from either direction are
 * rethrown as ArchiveException.
 */
using System.IO;

namespace SapHana.Metadata
{
    internal sealed class Bzip2Coder: Coder
	{
        /// <summary>
        /// Block-size level given to the encoder; 9 is the largest bzip2 level, with 900 KB blocks.
        /// </summary>
        private int blockSize = 9;
        private bool encode = true;

        /// <summary>
        /// The base id is the one MethodNameLookup names BZip2.
        /// </summary>
        public Bzip2Coder(bool encode): base(262658L)
        {
            this.encode = encode;
        }

        public override void Code()
        {
            IInputStream input = this.GetInStream(0);
            IOutputStream output = this.GetOutStream(0);
            try
            {
                if (this.encode)
                {
                    this.Compress(input, output);
                }
                else
                {
                    this.Decompress(input, output);
                }
            }
            catch (IOException ex)
            {
                throw new ArchiveException(ex);
            }
        }

        private void Compress(IInputStream input, IOutputStream output)
        {
            // The encoder writes into the output's write view. The q call in finally is reached
            // whether the read loop ends normally or throws.
            Bzip2Encoder encoder = new Bzip2Encoder(output.AsWriteStream(), this.blockSize, null);
            try
            {
                byte[] array = new byte[4096];
                int num;
                while ((num = input.Read(array, 0, 4096)) > 0)
                {
                    encoder.H(array, 0, num);
                }
            }
            finally
            {
                encoder.q();
            }
        }

        private void Decompress(IInputStream input, IOutputStream output)
        {
            // The decoder reads through the input's read view. K is called once before the first
            // read, and xo in finally runs however the copy loop ends.
            Bzip2Decoder decoder = new Bzip2Decoder(input.AsReadStream());
            try
            {
                decoder.K();
                byte[] array = new byte[4096];
                int num;
                while ((num = decoder.Yr(array, 0, array.Length)) > 0)
                {
                    output.Write(array, 0, num);
                }
            }
            finally
            {
                decoder.xo();
            }
        }
    }
}
