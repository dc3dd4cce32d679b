/*
 * Compresses the input into an LZMA2 stream with a dictionary size chosen by level, then stores
 * the one-byte dictionary property that GetProperties returns. Until Code has run, GetProperties
 * gives an empty array.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
    internal sealed class Lzma2Encoder : Coder
    {
        private ContentStream input;
        private ContentStream output;
        private byte[] properties;
        /// <summary>
        /// Compression level; ConfigureDictionary treats 1 or lower alike and anything above 4
        /// alike.
        /// </summary>
        private int level = 1;

        public Lzma2Encoder() : base(33)
        {
        }

        public override byte[] GetProperties()
        {
            if (this.properties != null)
            {
                return this.properties;
            }
            return new byte[0];
        }

        public void SetLevel(int value)
        {
            this.level = value;
        }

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

        public override void Code()
        {
            try
            {
                Lzma2EncoderSettings settings = new Lzma2EncoderSettings();
                this.ConfigureDictionary(settings);
                Lzma2EncodeStream encoder = new Lzma2EncodeStream(output, settings);
                int num = 1048576;
                byte[] array = new byte[num];
                while (true)
                {
                    int num3 = this.input.Yr(array, 0, num);
                    if (num3 <= 0)
                    {
                        break;
                    }
                    encoder.Write(array, 0, num3);
                }
                // The property byte is computed only after the po call on the encoder.
                encoder.po();
                this.properties = new byte[1];
                // If settings.P() is zero the byte is 0. Otherwise the dictionary size, raised to
                // at least 4096, is passed to DictionarySizeCalc.G as size - 1, and 23 is
                // subtracted from the result.
                if (settings.P() == 0)
                {
                    this.properties[0] = 0;
                }
                else
                {
                    int num4 = Math.Max(settings.A(), 4096);
                    this.properties[0] = (byte)(DictionarySizeCalc.G(num4 - 1) - 23);
                }
            }
            catch (IOException ex)
            {
                throw new ArchiveException(ex);
            }
        }

        /// <summary>
        /// Maps level to dictionary size: 1 or lower gives 256 KiB, 2 gives 1 MiB, 3 gives 16 MiB,
        /// 4 gives 32 MiB, and anything above 4 gives 64 MiB.
        /// </summary>
        private void ConfigureDictionary(Lzma2EncoderSettings settings)
        {
            int dictionarySize;
            if (this.level <= 1)
            {
                dictionarySize = 262144;
            }
            else
            if (this.level == 2)
            {
                dictionarySize = 1048576;
            }
            else
            if (this.level == 3)
            {
                dictionarySize = 16777216;
            }
            else
            if (this.level == 4)
            {
                dictionarySize = 33554432;
            }
            else
            {
                dictionarySize = 67108864;
            }
            // An LzmaException from setting the size is caught and ignored, and encoding goes on
            // with the settings as they are.
            try
            {
                settings.u(dictionarySize);
            }
            catch (LzmaException)
            {
            }
        }
    }
}
