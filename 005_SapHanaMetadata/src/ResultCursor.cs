/*
 * Reads the rows of a server-side result set page by page. Rows come from a ResultSetCursor, which
 * must be attached through SetStatement before Fetch can return any row. When the current page
 * runs out and the last reply part does not report HasFlagOne, FetchNext sends a part-71 request.
 * That request carries the result-set id and the session's FetchSize, and the new reply is loaded
 * into the same cursor. Close sends a part-69 request to release the result set on the server, but
 * only while the session is connected and the last part lacks HasFlagSixteen. Repeat calls to
 * Close do nothing.
 */
namespace SapHana.Metadata
{
    internal class ResultCursor
    {
        private ResultSetCursor cursor;
        private HanaSession session;
        /// <summary>
        /// Identifies the result set to the server in both the fetch and the close requests.
        /// </summary>
        private byte[] resultSetId;
        private ColumnInfo2[] columns;
        /// <summary>
        /// The part that ended the most recent reply. Its flags decide whether another page is
        /// requested and whether Close must notify the server. FetchNext replaces it whenever the
        /// reply has any parts.
        /// </summary>
        private Part lastPart;
        private bool closed;

        public ResultCursor()
        {
        }

        public ResultCursor(HanaSession session, byte[] resultSetId, ColumnInfo2[] columns, Part lastPart)
        {
            this.session = session;
            this.resultSetId = resultSetId;
            this.columns = columns;
            this.lastPart = lastPart;
        }

        public void SetStatement(ResultSetCursor cursor)
        {
            this.cursor = cursor;
        }

        public ResultSetCursor GetStatement()
        {
            return cursor;
        }

        /// <summary>
        /// When the current page is exhausted and more data may exist, one more page is fetched.
        /// The result of the first MoveNext on that page is returned directly. Close runs only on
        /// the path where no further page is requested and no row was found.
        /// </summary>
        public bool Fetch()
        {
            if (cursor == null)
            {
                return false;
            }
            bool hasRow = cursor.MoveNext();
            if (!hasRow)
            {
                if (lastPart == null || !lastPart.HasFlagOne())
                {
                    FetchNext();
                    return cursor.MoveNext();
                }
            }
            if (!hasRow)
            {
                Close();
            }
            return hasRow;
        }

        public object GetValue(int index)
        {
            return cursor.GetValue(index);
        }

        public HanaSession GetConnection()
        {
            return session;
        }

        public void Close()
        {
            if (closed)
            {
                return;
            }
            // The close request is skipped without a live session or without a last part. It is
            // also skipped when the last part reports HasFlagSixteen.
            if (session != null && session.IsConnected() && lastPart != null && !lastPart.HasFlagSixteen())
            {
                CloseResultSet();
            }
            if (cursor != null)
            {
                cursor.Release();
            }
            cursor = null;
            closed = true;
        }

        public bool IsClosed()
        {
            return closed;
        }

        private void CloseResultSet()
        {
            // The request buffer is released after Send has returned the reply object, and the
            // reply is read after that.
            RequestBuffer buffer = session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(session, buffer);
            ArchiveWriter2 part = builder.AddPart(69);
            part.AddChunk(resultSetId);
            part.Finish();
            builder.Finish();
            IPacketReader reply = session.GetProtocolSession().Send(buffer.GetBytes(), 0, buffer.GetLength());
            session.ReleaseBuffer(buffer);
            PacketReader reader = new PacketReader((BinaryReaderBase)reply);
            reader.ReadToRowsPart();
            reader.SkipRemaining();
        }

        /// <summary>
        /// The reply is scanned part by part. Parts of kind 39 update the session id from their
        /// field 1. The final part, when it is a FetchPart, sets how many rows the cursor will
        /// serve. The cursor is released before the new reply is attached to it.
        /// </summary>
        private void FetchNext()
        {
            if (session == null)
            {
                return;
            }
            RequestBuffer buffer = session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(session, buffer);
            ArchiveWriter2 part = builder.AddPart(71);
            part.AddChunk(resultSetId);
            part.AddCount(session.GetSettings().FetchSize);
            part.Finish();
            builder.Finish();
            IPacketReader reply = session.GetProtocolSession().Send(buffer.GetBytes(), 0, buffer.GetLength());
            session.ReleaseBuffer(buffer);
            PacketReader reader = new PacketReader((BinaryReaderBase)reply);
            reader.SetParts(columns);
            Part current = null;
            while (reader.ReadNextPart())
            {
                current = reader.GetLastPart();
                if (current.GetKind() == 39)
                {
                    BatchParamsPart paramsPart = (BatchParamsPart)current;
                    session.SetSessionId((byte[])paramsPart.GetFieldValue(1));
                }
            }
            cursor.Release();
            cursor.SetReply((ReplyStream)reply);
            if (current is FetchPart)
            {
                cursor.Begin(((FetchPart)current).GetRowCount());
            }
            if (current != null)
            {
                lastPart = current;
            }
        }
    }
}
