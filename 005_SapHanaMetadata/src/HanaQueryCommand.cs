namespace SapHana.Metadata
{
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of a direct executor object.
    ///
    /// Description:
    ///     An SQL statement is sent to the server and executed directly.
    /// </summary>
    internal sealed class HanaQueryCommand : HanaCommandBase
    {
        /// <summary>
        /// The SQL statement.
        /// </summary>
        private readonly string sql;
        /// <summary>
        /// The result set mode.
        /// </summary>
        private readonly ResultSetMode mode;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaQueryCommand"/> class.
        /// </summary>
        /// <param name="sql">
        /// The SQL statement.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="mode">
        /// The result set mode.
        /// </param>
        public HanaQueryCommand(string sql, HanaSession session, ResultSetMode mode) : base(session)
        {
            this.sql = sql;
            this.mode = mode;
        }
        
        /// <summary>
        /// Executes a query.
        /// </summary>
        /// <returns>
        /// The result set.
        /// </returns>
        internal override IResultSet ExecuteResultSet()
        {
            RequestBuffer protocolResources = this.session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(this.session, protocolResources);

            // Kind 2 is the same request kind the batch command uses, here with one statement and
            // the search path on every call.
            ArchiveWriter2 request = builder.AddPart(2);
            request.AddList(this.session.GetSearchPath());
            request.AddLabel(this.sql);
            request.Finish();
            builder.Finish();

            IPacketReader reply = this.session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            this.session.ReleaseBuffer(protocolResources);

            PacketReader reader = new PacketReader(reply);
            reader.ReadToRowsPart();

            // The session ID changes only when the reply carries that part.
            if (PartLocator.FindReadPart(reader) != null)
            {
                this.session.SetSessionId((byte[])PartLocator.FindReadPart(reader).GetFieldValue(1));
            }

            FieldDescriptorsPart descriptors = PartLocator.FindStatementInfoPart(reader);

            // An empty column array makes GetRowsAffected report the row count instead of -1.
            EvdeFen.Sql.ColumnInfo[] resultSetMetadata = new EvdeFen.Sql.ColumnInfo[] { };
            if (descriptors != null)
            {
                resultSetMetadata = MetadataProvider.ToColumnInfos(descriptors.Finish());
            }

            int rowCount = -1;
            ResultIdsPart resultIds = PartLocator.FindRowsPart(reader);
            if (resultIds != null)
            {
                rowCount = resultIds.GetResultIds()[0];
            }

            ResultCursor cursor = null;
            BinaryPart data = PartLocator.FindStreamPart(reader);

            // A cursor is built only when both descriptors and data arrived; data without a fetch
            // part is treated as a malformed reply.
            if (data != null && descriptors != null)
            {
                FetchPart fetchPart = PartLocator.FindDataPart(reader);
                if (fetchPart == null)
                {
                    throw ErrorMessages.CreateException("HanaStatement", "The value of {0} can not be null.", "ResultSetPart");
                }

                cursor = new ResultCursor(this.session, data.GetData(), descriptors.Finish(), fetchPart);
                fetchPart.Start(cursor);
            }

            // The reader is handed to the result set unread; the caller must Close it to consume
            // the rest of the reply.
            HanaDataResultSet resultSet = new HanaDataResultSet(cursor, this.session, reader, resultSetMetadata, this.mode, rowCount);
            resultSet.SetWarnings(reader.GetWarnings());

            return resultSet;
        }
    }
}
