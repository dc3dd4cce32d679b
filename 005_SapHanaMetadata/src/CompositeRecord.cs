/*
 * Turns a record of three integer fields and three optional byte arrays into one byte array, in a
 * fixed order: Flags, Body, Version, Attachment, Checksum.
 */
using System;

namespace SapHana.Metadata
{
    internal sealed class CompositeRecord
    {
        public int Flags;
        public byte[] Body;
        public int Version;
        public byte[] Attachment;
        public byte[] Checksum;

        /// <summary>
        /// Each array is preceded by its length, so reordering these steps shifts every later field
        /// in the output.
        /// </summary>
        public byte[] Serialize()
        {
            var output = new PacketBuffer();
            output.SJ(Flags);

            // A null Body counts as length 0, like an empty one, and then no body bytes follow.
            var bytes = Body == null ? 0 : Body.Length;
            output.SJ(bytes);
            if (bytes > 0) output.H(Body);

            output.SJ(Version);

            bytes = Attachment == null ? 0 : Attachment.Length;
            output.SJ(bytes);
            if (bytes > 0) output.H(Attachment);

            bytes = Checksum == null ? 0 : Checksum.Length;
            output.SJ(bytes);
            if (bytes > 0) output.H(Checksum);

            return output.i();
        }
    }
}
