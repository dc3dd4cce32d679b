namespace SapHana.Metadata
{
    /// <summary>
    /// The rows of a result set (part kind 5). Its rows are not read with the part: ReadBody stops
    /// after the header and leaves the reply at the first row. Start hands the reply to the result
    /// cursor, which reads GetRowCount rows from it; SkipPadding moves that cursor to the next row;
    /// Finish moves the reply past whatever rows are left and the padding, to the next part.
    /// </summary>
    internal sealed class FetchPart : Part
    {
        private readonly ColumnInfo2[] columns;
        private ResultCursor cursor;
        private int rowsStart;

        public FetchPart(BinaryReaderBase reader, ColumnInfo2[] columns) : base(5, reader)
        {
            this.columns = columns;
        }

        protected override void ReadBuffer()
        {
            rowsStart = ((ReplyStream)reader).GetPosition();
        }

        public int GetRowCount()
        {
            return argumentCount;
        }

        public void Start(ResultCursor cursor)
        {
            ResultSetCursor rows = new ResultSetCursor(cursor.GetConnection(), columns);
            rows.SetReply((ReplyStream)reader);
            rows.Begin(argumentCount);
            cursor.SetStatement(rows);
            this.cursor = cursor;
        }

        public bool SkipPadding()
        {
            return cursor != null && cursor.Fetch();
        }

        public new void Finish()
        {
            int end = rowsStart + bufferLength + Padding(bufferLength);
            ReplyStream reply = (ReplyStream)reader;
            reply.Seek(System.Math.Min(end, reply.GetPosition() + reply.Remaining()));
        }
    }
}
