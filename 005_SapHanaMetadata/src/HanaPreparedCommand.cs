namespace SapHana.Metadata
{
    using EvdeFen.Sql;

    /// <summary>
    /// Provides an abstraction of a prepared statement object.
    ///
    /// Description:
    ///     The statement is prepared on the server and then executed with the
    ///     parameter values that have been set.
    /// </summary>
    internal sealed class HanaPreparedCommand : HanaCommandBase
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
        /// The result set metadata.
        /// </summary>
        private FieldDescriptorsPart resultMetadata;
        /// <summary>
        /// The parameters metadata.
        /// </summary>
        private ColumnDescriptorsPart parameterMetadata;
        /// <summary>
        /// The statement ID.
        /// </summary>
        private ResultSetIdPart statementId;
        /// <summary>
        /// The parameters.
        /// </summary>
        private ParameterInfo[] parameters;
        /// <summary>
        /// The parameter values.
        /// </summary>
        private object[] values;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaPreparedCommand"/> class.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="sql">
        /// The SQL statement.
        /// </param>
        /// <param name="mode">
        /// The result set mode.
        /// </param>
        public HanaPreparedCommand(HanaSession session, string sql, ResultSetMode mode) : base(session)
        {
            // Prepare must run before any parameter or execute call; until then parameters is null
            // and GetParameter throws NullReferenceException.
            this.sql = sql;
            this.mode = mode;
        }

        /// <summary>
        /// Resets the prepared statement.
        /// </summary>
        private void Reset()
        {
            // Clears everything from an earlier Prepare so a new statement ID is never paired with
            // old metadata or values.
            this.resultMetadata = null;
            this.parameterMetadata = null;
            this.statementId = null;
            // Empty arrays make every index invalid when the server describes no parameters.
            this.parameters = new ParameterInfo[0];
            this.values = new object[0];
        }
        
        /// <summary>
        /// Prepares the statement.
        /// </summary>
        public void Prepare()
        {
            this.Reset();

            RequestBuffer protocolResources = this.session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(this.session, protocolResources);

            ArchiveWriter2 request = builder.AddPart(3);
            // The session's search path is sent with every prepare request.
            request.AddList(this.session.GetSearchPath());
            request.AddLabel(this.sql);
            request.Finish();
            builder.Finish();

            IPacketReader reply = this.session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            this.session.ReleaseBuffer(protocolResources);

            PacketReader reader = new PacketReader(reply);
            reader.ReadToRowsPart();

            // Result metadata, statement ID and parameter metadata each stay null when the reply
            // lacks that part.
            this.resultMetadata = PartLocator.FindStatementInfoPart(reader);
            this.statementId = PartLocator.FindAuthPart(reader);
            this.parameterMetadata = PartLocator.FindCommandPart(reader);

            BatchParamsPart sessionPart = PartLocator.FindReadPart(reader);
            // The session ID changes only when the reply carries that part.
            if (sessionPart != null)
            {
                this.session.SetSessionId((byte[])sessionPart.GetFieldValue(1));
            }

            // The reply is consumed completely here; nothing from the prepare reply is read later.
            reader.SkipRemaining();

            if (this.parameterMetadata != null)
            {
                ParameterInfo[] columns = this.parameterMetadata.GetColumns();
                this.parameters = new ParameterInfo[columns.Length];

                // Name and type are copied into new objects, so SetParameter can change a type
                // without touching the server's descriptors.
                for (int index = 0; index < columns.Length; index++)
                {
                    ParameterInfo parameter = new ParameterInfo();
                    parameter.parameterName = columns[index].parameterName;
                    parameter.dataType = columns[index].dataType;
                    this.parameters[index] = parameter;
                }

                this.values = new object[this.parameters.Length];
            }
        }

        /// <summary>
        /// Returns the parameter at the given index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The parameter.
        /// </returns>
        public ParameterInfo GetParameter(int index)
        {
            // Only the upper bound is checked; a negative index fails with the array's
            // IndexOutOfRangeException.
            if (index >= this.parameters.Length)
            {
                throw MessageFormatter.i(null, "Invalid parameter index [{0}].", new object[] { index });
            }

            return this.parameters[index];
        }

        /// <summary>
        /// Sets the parameter value at the given index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="xsdType">
        /// The sqlType.
        /// </param>
        public void SetParameter(int index, object value, int xsdType)
        {
            if (index >= this.parameters.Length)
            {
                throw MessageFormatter.i(null, "Invalid parameter index [{0}].", new object[] { index });
            }

            // The caller's type replaces the server-described type and stays in effect for later
            // executions until the next Prepare.
            this.parameters[index].dataType = xsdType;
            this.values[index] = value;
        }

        /// <summary>
        /// Sends a request for the prepared statement and reads the session
        /// information from the reply.
        /// </summary>
        public void ReadLobs()
        {
            RequestBuffer protocolResources = this.session.AcquireBuffer();
            PacketBuilder builder = PacketBuilder.Create(this.session, protocolResources);

            // Needs the statement ID from Prepare; without it the call throws
            // NullReferenceException.
            ArchiveWriter2 request = builder.AddPart(70);
            request.AddRaw(this.statementId.GetSize());
            request.Finish();
            builder.Finish();

            IPacketReader reply = this.session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            this.session.ReleaseBuffer(protocolResources);

            PacketReader reader = new PacketReader(reply);
            while (reader.ReadNextPart())
            {
                Part part = reader.GetLastPart();
                // Every part is read; each part of kind 39 replaces the session ID, so the last
                // one wins.
                if (part.GetKind() == 39)
                {
                    BatchParamsPart sessionPart = (BatchParamsPart)part;
                    this.session.SetSessionId((byte[])sessionPart.GetFieldValue(1));
                }
            }

            reader.SkipRemaining();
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

            // One execute request carries the statement ID and a single row of the current values.
            ArchiveWriter2 request = builder.AddPart(13);
            request.AddRaw(this.statementId.GetSize());
            request.AddRow(this.values, this.parameters);
            request.Finish();
            builder.Finish();

            IPacketReader reply = this.session.GetProtocolSession().Route(protocolResources.GetBytes(), 0, protocolResources.GetLength());
            this.session.ReleaseBuffer(protocolResources);

            PacketReader reader = new PacketReader(reply);
            // Metadata cached from Prepare is handed to the reader before parsing, so rows can be
            // decoded when the reply carries no descriptors.
            if (this.resultMetadata != null)
            {
                reader.SetParts(this.resultMetadata.Finish());
            }

            reader.ReadToRowsPart();

            // Metadata found in the first execute reply is cached and reused by later executions.
            if (this.resultMetadata == null)
            {
                this.resultMetadata = PartLocator.FindStatementInfoPart(reader);
            }

            // An empty column array makes GetRowsAffected report the row count instead of -1.
            EvdeFen.Sql.ColumnInfo[] resultSetMetadata = new EvdeFen.Sql.ColumnInfo[] { };
            if (this.resultMetadata != null && this.resultMetadata.Finish() != null)
            {
                resultSetMetadata = MetadataProvider.ToColumnInfos(this.resultMetadata.Finish());
            }

            ResultCursor cursor = null;
            BinaryPart data = PartLocator.FindStreamPart(reader);

            if (this.resultMetadata != null && data != null)
            {
                FetchPart fetchPart = PartLocator.FindDataPart(reader);
                if (fetchPart == null)
                {
                    // A data part without a fetch part is treated as a malformed reply.
                    throw ErrorMessages.CreateException("HanaStatement", "The value of {0} can not be null.", "ResultSetPart");
                }

                cursor = new ResultCursor(this.session, data.GetData(), this.resultMetadata.Finish(), fetchPart);
                fetchPart.Start(cursor);
            }

            // -1 when the reply carries no row count.
            int rowCount = -1;
            ResultIdsPart resultIds = PartLocator.FindRowsPart(reader);
            if (resultIds != null)
            {
                rowCount = resultIds.GetResultIds()[0];
            }

            // The reader is not skipped here; the result set owns it, and its Close consumes the
            // rest of the reply.
            HanaDataResultSet resultSet = new HanaDataResultSet(cursor, this.session, reader, resultSetMetadata, this.mode, rowCount);
            resultSet.SetWarnings(reader.GetWarnings());

            return resultSet;
        }
    }
}
