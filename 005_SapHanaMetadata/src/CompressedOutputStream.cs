/*
 * Passes each written byte range to a DeflateEncoder as a non-final chunk, then Close makes one
 * final zero-length call to finish the compressed output and wraps any failure in an
 * ArchiveException.
 */
using System;

namespace SapHana.Metadata
{
    internal sealed class CompressedOutputStream : ContentStream
    {
        private DeflateEncoder encoder;

        /// <summary>
        /// When true, Close releases the encoder in its finally block, so the release happens even
        /// if the final compression call throws.
        /// </summary>
        private bool releaseEncoder;

        public CompressedOutputStream(DeflateEncoder encoder, bool releaseEncoder)
        {
            this.encoder = encoder;
            this.releaseEncoder = releaseEncoder;
        }

        public override void WriteByte(int value)
        {
            // Wraps the byte in a one-element array so it goes through the same Write path.
            Write(new byte[1] { (byte)value }, 0, 1);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            encoder.Compress(buffer, offset, count, final: false);
        }

        public override void Close()
        {
            try
            {
                encoder.Compress(ConnectionContext.h, 0, 0, final: true);
            }
            catch (Exception e)
            {
                throw new ArchiveException(e);
            }
            finally
            {
                if (releaseEncoder)
                {
                    encoder.Release();
                }
            }
        }
    }
}
