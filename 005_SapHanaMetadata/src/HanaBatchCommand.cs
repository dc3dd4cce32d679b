namespace SapHana.Metadata
{
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of a batch executor object.
    ///
    /// Description:
    ///     An SQL statement is added to a batch and then the batch is submitted for
    ///     execution on the database server.
    /// </summary>
    internal sealed class HanaBatchCommand : HanaCommandBase
    {
        /// <summary>
        /// Indicates whether the session variables have been sent.
        /// </summary>
        private bool searchPathSent;
        /// <summary>
        /// The batch.
        /// </summary>
        private readonly ItemList3<string> statements = new ItemList3<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaBatchCommand"/> class.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        public HanaBatchCommand(HanaSession session) : base(session)
        {
        }

        /// <summary>
        /// Adds an SQL statement to a batch.
        /// </summary>
        /// <param name="sqlStatement">
        /// The SQL statement.
        /// </param>
        public void AddBatchCommand(string sqlStatement)
        {
            // Statements keep their insertion order; ExecuteResultSet sends them in that order and
            // reads the counts back by the same index.
            this.statements.Add(sqlStatement);
        }
        /// <summary>
        /// Executes a batch.
        /// </summary>
        /// <returns>
        /// The result set.
        /// </returns>
        internal override IResultSet ExecuteResultSet()
        {
            int numberOfSql = this.statements.Sl();
            // One count per statement, aligned by index with the statements list.
            int[] rowCountArray = new int[numberOfSql];

            RequestBuffer protocolResources = session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(session, protocolResources);

            using (CollectionEnumerator<string> enumerator = this.statements.i())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    ArchiveWriter2 request = builder.AddPart(2);

                    // The search path goes only with the first part this command ever sends; the
                    // flag is a field and is never reset, so later executions omit it.
                    if (!this.searchPathSent)
                    {
                        request.AddList(this.session.GetSearchPath());
                        this.searchPathSent = true;
                    }

                    request.AddLabel(current);
                    request.Finish();
                }
            }

            builder.Finish();

            IPacketReader reply = this.session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            this.session.ReleaseBuffer(protocolResources);

            PacketReader reader = new PacketReader(reply);
            reader.ReadToRowsPart();

            for (int count = 0; count < numberOfSql; count++)
            {
                // Header i carries the reply for statement i; a header without part 12 gives that
                // statement a count of -1.
                ResultIdsPart number = (ResultIdsPart)reader.Headers.Mr(count).FindPart(12);
                rowCountArray[count] = (number != null ? number.GetResultIds() : new[] {-1})[0];
            }

            HanaUpdateResultSet resultSet = new HanaUpdateResultSet(rowCountArray);
            resultSet.SetWarnings(reader.GetWarnings());

            reader.SkipRemaining();

            return resultSet;
        }
    }
}
