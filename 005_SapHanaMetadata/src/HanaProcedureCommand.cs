namespace SapHana.Metadata
{
    using System;
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of a batched insert object.
    /// </summary>
    internal sealed class HanaProcedureCommand : HanaCommandBase
    {
        /// <summary>
        /// The prepared query.
        /// </summary>
        private readonly string sql;
        /// <summary>
        /// The parameter type descriptor.
        /// </summary>
        private ColumnDescriptorsPart parameterMetadata;
        /// <summary>
        /// The statement ID.
        /// </summary>
        private ResultSetIdPart statementIdPart;
        /// <summary>
        /// The request buffer.
        /// </summary>
        private RequestBuffer requestBuffer;
        /// <summary>
        /// The request message.
        /// </summary>
        private PacketBuilder builder;
        /// <summary>
        /// The request part.
        /// </summary>
        private ArchiveWriter2 request;
        /// <summary>
        /// The protocol data part.
        /// </summary>
        private ParameterPart parameterPart;
        /// <summary>
        /// The rows affected.
        /// </summary>
        private int[] updateCounts;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaProcedureCommand"/> class.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="sql">
        /// The query.
        /// </param>
        public HanaProcedureCommand(HanaSession session, string sql) : base(session)
        {
            // Rows are bound with BindParameters and sent in batches through ExecuteResultSet;
            // Prepare must run first.
            this.sql = sql;
        }

        /// <summary>
        /// Intializes the prepared statement.
        /// </summary>
        private void Reset()
        {
            // Update counts are not cleared, so they keep accumulating across Prepare calls.
            this.parameterMetadata = null;
            statementIdPart = null;
        }

        /// <summary>
        /// Prepares the query.
        /// </summary>
        public void Prepare()
        {
            this.Reset();

            RequestBuffer protocolResources = this.session.AcquireBuffer();
            PacketBuilder prepareBuilder = PacketBuilder.Create(this.session, protocolResources);

            ArchiveWriter2 prepareRequest = prepareBuilder.AddPart(3);
            prepareRequest.AddList(this.session.GetSearchPath());
            prepareRequest.AddLabel(this.sql);
            prepareRequest.Finish();
            prepareBuilder.Finish();

            IPacketReader reply = this.session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            this.session.ReleaseBuffer(protocolResources);

            PacketReader reader = new PacketReader(reply);
            reader.ReadToRowsPart();

            this.statementIdPart = PartLocator.FindAuthPart(reader);
            this.parameterMetadata = PartLocator.FindCommandPart(reader);

            if (PartLocator.FindReadPart(reader) != null)
            {
                // The session ID changes only when the prepare reply carries that part.
                this.session.SetSessionId((byte[])PartLocator.FindReadPart(reader).GetFieldValue(1));
            }

            reader.SkipRemaining();
        }

        /// <summary>
        /// Adds a row of parameter values to the current batch. The batch is sent
        /// when the row does not fit into the request buffer.
        /// </summary>
        /// <param name="parameters">
        /// The query parameters.
        /// </param>
        /// <param name="values">
        /// The converted values.
        /// </param>
        public void BindParameters(EvdeFen.Sql.QueryParameterCollection parameters, ConvertedParameter[] values)
        {
            object[] rowValues;
            bool newBatch = false;

            if (values == null)
            {
                // Without pre-converted values, each parameter is converted against the server
                // descriptor at the same index, so the parameter count must not exceed the
                // descriptor count.
                values = new ConvertedParameter[parameters.Size()];
                for (int index = 0; index < parameters.Size(); index++)
                {
                    ConvertedParameter value = HanaDataAccess.ConvertParameter(parameters.Get(index), this.parameterMetadata.GetColumns()[index]);
                    values[index] = value;
                }
            }

            if (this.builder == null)
            {
                // Parameter types are fixed from the first row of a batch; later rows in the batch
                // reuse these infos.
                ParameterInfo[] infos = new ParameterInfo[this.parameterMetadata.GetColumns().Length];
                for (int index = 0; index < infos.Length; index++)
                {
                    ParameterInfo info = new ParameterInfo();
                    info.parameterName = this.parameterMetadata.GetColumns()[index].parameterName;
                    info.dataType = values[index].TypeCode;
                    infos[index] = info;
                }

                // This buffer stays held across calls until ExecuteResultSet sends it and returns
                // it to the pool.
                this.requestBuffer = this.session.AcquireBuffer();
                newBatch = true;
                this.builder = PacketBuilder.Create(this.session, this.requestBuffer);
                this.request = this.builder.AddPart(13);
                this.request.AddRaw(this.statementIdPart.GetSize());
                this.parameterPart = new ParameterPart(this.requestBuffer, infos);
            }

            rowValues = new object[parameters.Size()];
            for (int index = 0; index < rowValues.Length; index++)
            {
                rowValues[index] = values[index].Value;
            }

            // A row that fits is appended to the open batch and nothing is sent.
            if (this.parameterPart.FitsInBuffer(rowValues))
            {
                this.parameterPart.SetValues(rowValues);
                this.parameterPart.WriteBody();
                return;
            }

            // A row that does not fit into an empty batch never will, so the call throws instead
            // of recursing forever.
            if (newBatch)
            {
                throw new InvalidOperationException("The parameter values do not fit into the request buffer.");
            }

            // The full batch is sent; FlushBatch clears the builder, so the recursive call opens a
            // new batch starting with this row.
            this.ExecuteResultSet();
            this.requestBuffer = null;
            this.BindParameters(parameters, values);
        }

        /// <summary>
        /// Closes the current request.
        /// </summary>
        private void FlushBatch()
        {
            // The parameter part is attached before anything is finished; each piece is cleared
            // afterwards, so a second flush does nothing.
            if (this.request != null && this.parameterPart != null)
            {
                this.request.AddEntry(this.parameterPart);
            }

            if (this.parameterPart != null)
            {
                this.parameterPart.Finish();
                this.parameterPart = null;
            }

            if (this.request != null)
            {
                this.request.Finish();
                this.request = null;
            }

            if (this.builder != null)
            {
                this.builder.Finish();
                this.builder = null;
            }
        }

        /// <summary>
        /// Sends the current batch and gets the number of records that have been inserted.
        /// </summary>
        internal override IResultSet ExecuteResultSet()
        {
            this.FlushBatch();

            // Sends the buffer filled by BindParameters and returns it to the pool right after.
            IPacketReader reply = this.session.GetProtocolSession().Route(this.requestBuffer.GetBytes(), 0, this.requestBuffer.GetLength());
            this.session.ReleaseBuffer(this.requestBuffer);

            PacketReader reader = new PacketReader(reply);
            reader.ReadToRowsPart();

            ResultIdsPart resultIds = PartLocator.FindRowsPart(reader);
            int[] counts = resultIds != null ? resultIds.GetResultIds() : new int[] { -1 };

            // Counts are appended across batches: batches returning [1, 1] and then [1] give [1,
            // 1, 1].
            if (this.updateCounts == null)
            {
                this.updateCounts = counts;
            }
            else
            {
                int[] merged = new int[this.updateCounts.Length + counts.Length];
                BufferUtils.H(this.updateCounts, 0, merged, 0, this.updateCounts.Length);
                BufferUtils.H(counts, 0, merged, this.updateCounts.Length, counts.Length);
                this.updateCounts = merged;
            }

            HanaUpdateResultSet resultSet = new HanaUpdateResultSet(this.updateCounts);
            resultSet.SetWarnings(reader.GetWarnings());
            reader.SkipRemaining();

            return resultSet;
        }
    }
}
