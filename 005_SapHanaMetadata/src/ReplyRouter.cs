using System;
using System.IO;

namespace SapHana.Metadata
{
    /// <summary>
    /// Sends requests over the session's connection and returns each reply as a ReplyStream: the
    /// 32-byte header first, whose field at offset 12 gives the length of the rest, then that many
    /// bytes. One request is in flight at a time. Send(data) sends without waiting for a reply.
    /// </summary>
    internal sealed class ReplyRouter
    {
        private readonly object gate = new object();
        private readonly MessageSender connection;
        private readonly HanaSession session;

        public ReplyRouter(MessageSender connection, HanaSession session)
        {
            this.connection = connection;
            this.session = session;
        }

        public void Send(byte[] data)
        {
            lock (gate)
            {
                connection.Send(data, 0, data.Length);
            }
        }

        public IPacketReader Send(byte[] data, int offset, int count)
        {
            lock (gate)
            {
                connection.Send(data, offset, count);
                return Receive();
            }
        }

        public IPacketReader Route(byte[] data, int offset, int count)
        {
            return Send(data, offset, count);
        }

        private ReplyStream Receive()
        {
            byte[] header = session.CreateReplyStream(32).ReadByteArray(32);
            int length = BinaryReaderBase.GetInt32LE(header, 12);
            if (length < 0)
            {
                throw new IOException(ErrorMessages.Format("Failed to parse the reply packet, {0}", "Invalid length " + length + "."));
            }
            ReplyStream reply = new ReplyStream(32 + length);
            reply.Write(header, 0, 32);
            ReplyStream body = session.CreateReplyStream(length);
            byte[] chunk = new byte[Math.Min(length, 65536)];
            for (int left = length; left > 0;)
            {
                int size = Math.Min(left, chunk.Length);
                body.ReadInto(chunk, 0, size);
                reply.Write(chunk, 0, size);
                left -= size;
            }
            return reply;
        }
    }
}
