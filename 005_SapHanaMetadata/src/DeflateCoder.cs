/*
 * Runs Deflate compression or decompression, chosen by the constructor flag, from input stream 0
 * to output stream 0. IOExceptions are rethrown as ArchiveException.
 */
using System.IO;

namespace SapHana.Metadata
{
	internal sealed class DeflateCoder : Coder
	{
        private bool encode = true;

        /// <summary>
        /// The base id is the one MethodNameLookup names Deflate.
        /// </summary>
        public DeflateCoder(bool encode): base(262408L)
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
            // The compression stream writes into the output's write view. Closing it in finally
            // runs on every exit, including when a read throws.
            CompressionStream2 stream = new CompressionStream2(output.AsWriteStream());
            try
            {
                byte[] array = new byte[4096];
                int num;
                while ((num = input.Read(array, 0, 4096)) > 0)
                {
                    stream.Write(array, 0, num);
                }
            }
            finally
            {
                stream.Close();
            }
        }

        private void Decompress(IInputStream input, IOutputStream output)
        {
            // Compressed bytes are read through the input's read view. Decoded chunks of up to
            // 4096 bytes are copied out until Yr returns zero or less, and xo runs in finally.
            DeflateDecoderStream stream = new DeflateDecoderStream(input.AsReadStream());
            try
            {
                byte[] array = new byte[4096];
                int num;
                while ((num = stream.Yr(array, 0, array.Length)) > 0)
                {
                    output.Write(array, 0, num);
                }
            }
            finally
            {
                stream.xo();
            }
        }
	}
}
