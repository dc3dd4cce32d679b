/*
 * Keeps the driver's message texts and holds the pieces of reply packets. ErrorMessages maps each
 * message template to its text for the default language, and its shared Instance is handed to
 * MessageFormatter by Format and CreateException. PacketHeader holds one part's kind, length,
 * count and raw bytes, and PacketHeaderCollection holds the parts of a packet.
 * BlockingPacketBuffer is shared by a writing side and a reading thread: Write appends under a
 * lock and wakes waiters, and Read blocks until the requested byte count has arrived or its
 * timeout passes.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
    internal class ErrorMessages : ErrorFactoryBase
    {
        private IndexMap<string, string> m_mapProductMessages;

        protected internal ErrorMessages()
        {
            // Every entry maps a template to the same text, so Localize gives back its input for
            // listed templates too; the templates keep their {n} placeholders for MessageFormatter
            // to fill.
            m_mapProductMessages = new IndexMap<string, string>();
            m_mapProductMessages.Add("Unable to connect with {0}:{1}.", "Unable to connect with {0}:{1}.");
            m_mapProductMessages.Add("Unable to create the session.", "Unable to create the session.");
            m_mapProductMessages.Add("The token type {0} is not supported.", "The token type {0} is not supported.");
            m_mapProductMessages.Add("The token \'{0}\' unexpected.", "The token \'{0}\' unexpected.");
            m_mapProductMessages.Add("Failed to parse token {0}, {1}.", "Failed to parse token {0}, {1}.");
            m_mapProductMessages.Add("Failed to login \'{0}\', {1}", "Failed to login \'{0}\', {1}");
            m_mapProductMessages.Add("The data type \'{0}\' is not supported.", "The data type \'{0}\' is not supported.");
            m_mapProductMessages.Add("The SQL Error Number is {0}, State is {1}, Severity is {2}, Error is \'{3}\', Server name is {4}, Line number is {5}.", "The SQL Error Number is {0}, State is {1}, Severity is {2}, Error is \'{3}\', Server name is {4}, Line number is {5}.");
            m_mapProductMessages.Add("Failed to write the column \'{0}\', type is {1}, data is \'{2}\'. Message: {3}", "Failed to write the column \'{0}\', type is {1}, data is \'{2}\'. Message: {3}");
            m_mapProductMessages.Add("Failed to parse the reply packet, {0}", "Failed to parse the reply packet, {0}");
            m_mapProductMessages.Add("The wrong server challenger has been received.", "The wrong server challenger has been received.");
            m_mapProductMessages.Add("The value of {0} can not be null.", "The value of {0} can not be null.");
        }

        /// <summary>
        /// langID must not be null, since Equals is called on it. For any other language, or a
        /// template that is missing or empty in the table, the template is returned unchanged.
        /// </summary>
        public string Localize(string langID, string arg) {
            string msg = arg;
            if (langID.Equals(MessageFormatter.DefaultLanguage))
            {
                string iMsg = m_mapProductMessages.Get(arg);
                if (!StringUtil.IsEmpty(iMsg))
                {
                    msg = iMsg;
                }
            }
            return msg;
        }

        /// <summary>
        /// Both helpers pass the shared Instance as the message table that MessageFormatter works
        /// with.
        /// </summary>
        public static string Format(string id, params Object[] args)
        {
            return MessageFormatter.Format(Instance, id, args);
        }

        public static EvaluationException CreateException(string id, string desc, params Object[] args)
        {
            return MessageFormatter.CreateException(Instance, id, desc, args);
        }

        public static ErrorMessages Instance = new ErrorMessages();
    }

    internal abstract class PacketSection
    {
        protected PacketSection()
            : base()
        {
        }
    }

    internal class PacketHeader : PacketSection
    {
        /// <summary>
        /// SetData keeps the caller's array itself, so later changes to that array show through
        /// GetData.
        /// </summary>
        private byte[] lnodes;
        /// <summary>
        /// Index 0 holds the kind, 1 the length and 2 the count; each stays 0 until its setter
        /// runs.
        /// </summary>
        private readonly int[] len = new int[3];
        public PacketHeader()
            : base()
        {
        }

        public void SetLength(int i)
        {
            len[1] = i;
        }

        public void SetKind(int i)
        {
            len[0] = i;
        }

        public int GetKind()
        {
            return len[0];
        }

        public int GetLength()
        {
            return len[1];
        }

        public void SetData(byte[] lnodes)
        {
            this.lnodes = lnodes;
        }

        public byte[] GetData()
        {
            return lnodes;
        }

        public void SetCount(int i)
        {
            len[2] = i;
        }

        public int GetCount()
        {
            return len[2];
        }
    }

    internal class PacketHeaderCollection : PacketSection
    {
        private readonly PacketHeader[] r;
        public PacketHeaderCollection(PacketHeader[] r)
            : base()
        {
            this.r = r;
        }

        public int GetPartCount()
        {
            return r.Length;
        }

        /// <summary>
        /// The array is indexed directly, so a value outside 0 to GetPartCount()-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public PacketHeader GetPart(int i)
        {
            return r[i];
        }
    }

    internal sealed class BlockingPacketBuffer : ReceiveHandler
    {
        public BlockingPacketBuffer() { }

        /// <summary>
        /// Guards buffer; Write signals on it after every append so a waiting Read rechecks the
        /// buffered length.
        /// </summary>
        private Object lockObject = new Object();
        private ByteBufferWriter buffer = new ByteBufferWriter();

        public bool Write(byte[] b, int off, int len)
        {
            lock (lockObject)
            {
                buffer.WriteBytes(b, off, len);
                StringUtil.NotifyAll(lockObject);
                return true;
            }
        }

        public byte[] Read(int bytesToRead, int timeout)
        {
            lock (lockObject)
            {
                // When enough bytes are already buffered, Read returns at once without waiting.
                if (buffer.GetLength() >= bytesToRead)
                {
                    return buffer.GetBytes();
                }
                long time = BufferUtils.CurrentTimeMillis();
                // -1 means no deadline, used when timeout is 0 or less; a timeout of 500 at a
                // clock of 1000 gives a limit of 1500.
                long limit = -1;
                if (timeout > 0)
                {
                    limit = time + timeout;
                }
                while (buffer.GetLength() < bytesToRead && (limit == -1 || time < limit))
                {
                    // Waits at most 100 ms per round, so the deadline is checked again even when
                    // no Write arrives.
                    StringUtil.Wait(lockObject, 100);
                    time = BufferUtils.CurrentTimeMillis();
                }
                if (buffer.GetLength() < bytesToRead)
                {
                    // Timeout or disconnected
                    if (limit > 0 && time > limit)
                    {
                        // Past the deadline, the short read is reported as a timeout.
                        throw new IOException(ErrorMessages.Format("Failed to parse the reply packet, {0}", "Timeout"));
                    }
                    // Any other short read is reported as missing bytes.
                    throw new IOException(ErrorMessages.Format("Failed to parse the reply packet, {0}", "Not enough bytes."));
                }
                return buffer.GetBytes();
            }
        }
    }
}
