/*
 * Splits the connection's incoming bytes into reply streams of requested sizes. Arriving bytes go
 * to the open stream until it is full, and the surplus waits in a growing buffer for the next
 * CreateStream, all under one lock.
 */
using System;

namespace SapHana.Metadata
{
    /// <summary>
    /// Takes the bytes the connection receives. CreateStream(size) hands out a reply stream for the
    /// next size bytes: bytes already received go into it at once, later ones as they arrive
    /// (ReplyStream.Write), and bytes beyond it wait here for the next stream.
    /// </summary>
    internal sealed class ReplyReceiver : ReceiveHandler
    {
        private readonly object gate = new object();
        /// <summary>
        /// Unclaimed bytes sit in pending from start for count bytes; sink is the open stream,
        /// still owed sinkLeft bytes.
        /// </summary>
        private byte[] pending;
        private int start;
        private int count;
        private ReplyStream sink;
        private int sinkLeft;

        public ReplyReceiver(int maxPacketSize)
        {
            pending = new byte[Math.Max(maxPacketSize, 1024)];
        }

        public bool Write(byte[] buffer, int offset, int length)
        {
            lock (gate)
            {
                if (sink != null)
                {
                    int taken = Math.Min(length, sinkLeft);
                    sink.Write(buffer, offset, taken);
                    sinkLeft -= taken;
                    offset += taken;
                    length -= taken;
                    // Once the stream has its full size it is released, so the rest of this chunk
                    // is kept for the next stream.
                    if (sinkLeft == 0)
                    {
                        sink = null;
                    }
                }
                if (length > 0)
                {
                    Keep(buffer, offset, length);
                }
                return true;
            }
        }

        public ReplyStream CreateStream(int size)
        {
            lock (gate)
            {
                ReplyStream stream = new ReplyStream(size);
                int taken = Math.Min(size, count);
                if (taken > 0)
                {
                    stream.Write(pending, start, taken);
                    start += taken;
                    count -= taken;
                }
                // With size 100 and 30 bytes pending, those 30 are copied now and the stream stays
                // open for 70 more; a fully served stream gets no sink.
                sinkLeft = size - taken;
                sink = sinkLeft > 0 ? stream : null;
                return stream;
            }
        }

        private void Keep(byte[] buffer, int offset, int length)
        {
            // When the tail lacks room, the bytes move to the front, and the buffer grows (at
            // least doubling) only when unclaimed plus new bytes exceed its length.
            if (start + count + length > pending.Length)
            {
                byte[] target = count + length > pending.Length ? new byte[Math.Max(pending.Length * 2, count + length)] : pending;
                Buffer.BlockCopy(pending, start, target, 0, count);
                pending = target;
                start = 0;
            }
            Buffer.BlockCopy(buffer, offset, pending, start + count, length);
            count += length;
        }
    }
}
