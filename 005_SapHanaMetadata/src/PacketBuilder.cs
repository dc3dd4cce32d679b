/*
 * Builds one request packet in a RequestBuffer. The constructor writes a fixed header with zeroed
 * length fields, AddPart appends numbered segments that may carry session context, and Finish
 * patches the lengths once the body is written. The session supplies the transaction id and a
 * sequence number at construction, and its auto-commit flag is cleared the first time a
 * context-bearing segment is added. Finish treats the first 32 bytes as header and measures the
 * buffer's current length, so it must be the last call.
 */
using System.Text;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal sealed class PacketBuilder
    {
        public static PacketBuilder Create(HanaSession session, RequestBuffer buffer)
        {
            return new PacketBuilder(buffer, session);
        }

        private PacketBuilder(RequestBuffer buffer, HanaSession session)
        {
            this.session = session;
            this.lastTransactionId = session.GetLastTransactionId();
            // NextSequenceNumber is called once per builder, so each packet takes its own number
            // from the session.
            this.sequenceNumber = session.NextSequenceNumber();
            this.buffer = buffer;
            this.WriteHeader();
        }

        private void WriteHeader()
        {
            ByteWriter.WriteLong(this.buffer, this.lastTransactionId);
            ByteWriter.WriteInt8(this.buffer, this.sequenceNumber);
            // These zeros are placeholders: Finish overwrites bytes 12, 16 and 20 with the body
            // length and segments.Sl().
            ByteWriter.WriteIntValue(this.buffer, 0);
            ByteWriter.WriteIntValue(this.buffer, 0);
            ByteWriter.WriteRawInt(this.buffer, 0);
            ByteWriter.WriteTinyInt(this.buffer, 0);
            ByteWriter.WriteLong(this.buffer, 0L);
            ByteWriter.WriteIntLength(this.buffer, 0);
        }

        public void Finish()
        {
            int totalLength = this.buffer.GetLength();
            // remaining starts as the body length after the 32-byte header. It drops by 24 for
            // each segment and by each part's size as they are walked in order.
            int remaining = totalLength - 32;
            byte[] bytes = this.buffer.GetBytes();
            for (int i = 0; i < this.segments.Sl(); i++)
            {
                ArchiveWriter2 segment = this.segments.Mr(i);
                remaining -= 24;
                for (int j = 0; j < segment.EntryCount(); j++)
                {
                    Part part = segment.GetEntry(j);
                    remaining -= part.GetSize();
                    // offset is 12 bytes into the current part. For example, with a total of 96,
                    // one segment and one 40-byte part, remaining goes 64, 40, 0; the part starts
                    // at 96 - 0 - 40 = 56, and 0 is written at 68.
                    int offset = totalLength - remaining - part.GetSize() + 12;
                    ByteWriter.WriteIntLE(bytes, offset, remaining);
                }
            }
            ByteWriter.WriteIntAt(bytes, 12, totalLength - 32);
            ByteWriter.WriteIntAt(bytes, 16, totalLength - 32);
            ByteWriter.WriteSingleByte(bytes, 20, this.segments.Sl());
        }

        public ArchiveWriter2 AddPart(int kind)
        {
            ArchiveWriter2 segment = new ArchiveWriter2(this.segments.Sl() + 1, kind, this.buffer);
            this.segments.Add(segment);
            // Segments of kinds 65, 66, 77 and 82 are returned bare, without the session record or
            // session id.
            bool flag = kind == 65 || kind == 66 || kind == 77 || kind == 82;
            ArchiveWriter2 result;
            if (flag)
            {
                result = segment;
            }
            else
            {
                bool flag2 = this.session.IsAutoCommit();
                if (flag2)
                {
                    int value = StringUtil.Se(this.session.GetCurrentSchema(), 1);
                    segment.AddFullRecord(value, this.session.GetSettings().Server, this.session.GetSettings().Port, value, this.session.GetSettings().Server, this.session.GetSettings().Port);
                    // Turning auto-commit off here means that only the first other-kind segment
                    // added while it was on carries this record.
                    this.session.SetAutoCommit(false);
                }
                bool flag3 = this.session.GetSessionId() != null;
                if (flag3)
                {
                    // Once the session has an id, every segment of another kind carries it.
                    segment.AddBlob(this.session.GetSessionId());
                }
                result = segment;
            }
            return result;
        }

        private readonly long lastTransactionId;

        private readonly int sequenceNumber;

        private readonly HanaSession session;

        private RequestBuffer buffer;

        /// <summary>
        /// The list order is the numbering that AddPart assigns (Sl() + 1) and the order in which
        /// Finish walks the segments.
        /// </summary>
        private ItemList3<ArchiveWriter2> segments = new ItemList3<ArchiveWriter2>();
    }
}
