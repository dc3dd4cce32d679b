/*
 * Connects to and queries SAP HANA through the EvdeFen.Sql data-access interfaces. Connect builds
 * a HanaSession, authenticates it by the configured scheme, and can set a schema and discover the
 * database name. Each metadata call first checks the session and then asks a new MetadataProvider.
 * ExecuteQuery turns a parsed or raw query into HANA SQL through HanaDialect and runs it as either
 * a prepared or a plain command. Batch calls go to a BatchOperationManager that is created on
 * first use. The ODBC flag, charset and column mapping are read once, in the constructor.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal class HanaDataAccess : EvdeFen.Sql.IDataAccess, EvdeFen.Sql.IBatchOperationMgr, EvdeFen.Sql.IRelationalDataAccess
    {
        private EvdeFen.Sql.IDataConnection connection;
        /// <summary>
        /// Null until Connect runs. After authentication it holds the session returned by the
        /// authenticator, which all later queries use.
        /// </summary>
        private HanaSession hanaConnection;
        private bool isOdbc;
        private ResultSetMode charset;
        private DataTypeMapper columnMapping;
        private EvdeFen.Sql.IBatchOperationMgr batchMgr;
        /// <summary>
        /// Settings come from DataConnection when the connection is one. Otherwise the defaults are
        /// non-ODBC, UTF8 and a ColumnSizeMapper built with null.
        /// </summary>
        public HanaDataAccess(EvdeFen.Sql.IDataConnection connection)
        {
            this.connection = connection;
            if (connection is DataConnection)
            {
                isOdbc = ((DataConnection)connection).IsOdbc();
                charset = (((DataConnection)connection)).GetCharset();
                columnMapping = ((DataConnection)connection).GetColumnMapping();
            }
            else
            {
                isOdbc = false;
                charset = ResultSetMode.UTF8;
                columnMapping = new ColumnSizeMapper(null);
            }
        }

        public bool GetAutoCommit()
        {
            return false;
        }

        public void SetAutoCommit(bool cmt)
        {
        }

        public void BeginTransaction()
        {
        }

        public void CommitTransaction()
        {
        }

        public void RollbackTransaction()
        {
        }

        public int GetIsolationLevel() { return 0; }
        public void SetIsolationLevel(int level)
        {
        }

        /// <summary>
        /// Throws both before Connect, when the session is still null, and after the session has
        /// dropped.
        /// </summary>
        private void CheckClosed(IConnectionState conn)
        {
            if (conn == null || !conn.IsConnected())
            {
                throw new Exception("The connection is not open.");
            }
        }

        public CatalogInfo[] GetCatalogs()
        {
            CheckClosed(hanaConnection);
            MetadataProvider metaMetadata = new MetadataProvider(hanaConnection, charset, columnMapping);
            return metaMetadata.GetCatalogs();
        }

        public SchemaInfo[] GetSchemas(string catalogName)
        {
            CheckClosed(hanaConnection);
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            metaMetaData.SetOptions(HanaConnectionSettings.FromConnection(connection));
            return metaMetaData.GetSchemas(catalogName);
        }

        /// <summary>
        /// A null or empty type list means both TABLE and VIEW. Each matching entry adds its
        /// results again, so a type listed twice is returned twice. Type names other than these two
        /// add nothing.
        /// </summary>
        public TableInfo[] GetTables(string catalog, string schemaPattern, string tableNamePattern, string[] tableTypes)
        {
            CheckClosed(hanaConnection);

            if (tableTypes == null || tableTypes.Length == 0)
            {
                tableTypes = new string[] { "TABLE", "VIEW" };
            }

            TableList listAll = new TableList();

            for (int i = 0; i < tableTypes.Length; i++)
            {
                if (StringUtil.StringIsSame(tableTypes[i], "TABLE"))
                {
                    TableInfo[] tableInfos = GetTables(catalog, schemaPattern, tableNamePattern);
                    listAll.AddRange(tableInfos);
                }

                if (StringUtil.StringIsSame(tableTypes[i], "VIEW"))
                {
                    TableInfo[] tableInfos = GetViews(catalog, schemaPattern, tableNamePattern);
                    listAll.AddRange(tableInfos);
                }
            }

            return listAll.ToArray();
        }

        /// <summary>
        /// Requests for TABLE use GetTablesAndViews on the provider. The VIEW path uses the
        /// provider's GetTables.
        /// </summary>
        private TableInfo[] GetTables(string catalog, string schemaPattern, string tableNamePattern)
        {
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            HanaConnectionSettings properties = HanaConnectionSettings.FromConnection(connection);
            metaMetaData.SetOptions(properties);
            // A null catalog falls back to the configured Database. Connect fills that value in
            // when it was empty.
            if (catalog == null)
            {
                catalog = properties.Database;
            }
            TableInfo[] tableInfos = metaMetaData.GetTablesAndViews(catalog, schemaPattern);
            return tableInfos;
        }

        private TableInfo[] GetViews(string catalog, string schemaPattern, string tableNamePattern)
        {
            MetadataProvider metaMetadata = new MetadataProvider(hanaConnection, charset, columnMapping);
            HanaConnectionSettings properties = HanaConnectionSettings.FromConnection(connection);
            metaMetadata.SetOptions(properties);
            if (catalog == null)
            {
                catalog = properties.Database;
            }
            TableInfo[] tableInfos = metaMetadata.GetTables(catalog, schemaPattern);
            return tableInfos;
        }

        public ColumnInfo[] GetColumns(string catalog, string schema, string table, string columnPattern)
        {
            CheckClosed(hanaConnection);
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            HanaConnectionSettings properties = HanaConnectionSettings.FromConnection(connection);
            metaMetaData.SetOptions(properties);
            if (catalog == null)
            {
                catalog = properties.Database;
            }
            return metaMetaData.GetColumns(catalog, schema, table);
        }

        public IndexInfo[] GetIndexes(string catalog, string schema, string table)
        {
            CheckClosed(hanaConnection);
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            return metaMetaData.GetIndexInfo(catalog, schema, table);
        }

        public SpInfo[] GetProcedures(string catalog, string schemaPattern, string procedureNamePattern)
        {
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            return metaMetaData.GetProcedures(catalog, schemaPattern, procedureNamePattern);
        }

        public SpParameterInfo[] GetProcedureParameters(string catalog, string schemaPattern, string procedureNamePattern)
        {
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            return metaMetaData.GetProcedureColumns(catalog, schemaPattern, procedureNamePattern);
        }

        public SpInfo[] GetFunctions(string catalog, string schemaPattern, string functionNamePattern)
        {
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            HanaConnectionSettings properties = HanaConnectionSettings.FromConnection(connection);
            metaMetaData.SetOptions(properties);
            if (catalog == null)
            {
                catalog = properties.Database;
            }
            return metaMetaData.GetProceduresByName(catalog, schemaPattern, functionNamePattern);
        }

        public SpParameterInfo[] GetFunctionParameters(string catalog, string schemaPattern, string functionNamePattern)
        {
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            HanaConnectionSettings properties = HanaConnectionSettings.FromConnection(connection);
            metaMetaData.SetOptions(properties);
            if (catalog == null)
            {
                catalog = properties.Database;
            }
            return metaMetaData.GetProcedureParameters(catalog, schemaPattern, functionNamePattern);
        }

        public EvdeFen.Sql.IDataStatement CreateStatement(SQLQuery query)
        {
            return new FallbackStatement(connection, query);
        }

        public EvdeFen.Sql.PreparedResult PrepareQuery(EvdeFen.Sql.IDataStatement stmt)
        {
            return null;
        }

        /// <summary>
        /// The statement goes through these steps in order: native-query check, dialect rebuild,
        /// optional zero-row limit, then a prepared or plain command. sql starts as the original
        /// query text and is replaced only when a parsed statement is rebuilt.
        /// </summary>
        public IResultSet ExecuteQuery(EvdeFen.Sql.IDataStatement stmt, QueryParameterCollection queryParams, int maxRows)
        {
            CheckClosed(hanaConnection);

            SQLQuery sqlQuery = stmt.GetQuery();

            ValidateNativeQuery(sqlQuery);

            string sql = sqlQuery.GetQuery().GetOriginal();

            // When the connection is ODBC and the command type is not 4, the parsed statement is
            // not rebuilt here. The original text is then kept unless parameters are present.
            bool rebuild = isOdbc && sqlQuery.GetCommandType() != 4;

            SqlStatement tsmt = sqlQuery.GetQuery().GetStatement();

            // MERGE alias handling and database-qualifier removal are applied to the parsed
            // statement. The statement is then rebuilt with quoted identifiers.
            if (!rebuild && tsmt != null)
            {
                HanaConnectionSettings props = HanaConnectionSettings.FromConnection(connection);
                if (props.IgnoreAliasInMerge && tsmt is SqlMergeStatement)
                {
                    tsmt = MergeStatementCloner.CloneWithResolvedTables((SqlMergeStatement)tsmt);
                }
                if (props.IgnoreDatabase)
                {
                    QueryRewriter modifier = new QueryRewriter();
                    modifier.SetMode(3);
                    SqlParser parser = new SqlParser(tsmt);
                    modifier.Modify(parser);
                    tsmt = parser.GetStatement();
                }
                SqlBuilder builder = SqlBuilder.CreateBuilder(HanaDialect.Instance);
                builder.SetBuildOptions(HanaDialect.QuotedOptions);
                sql = builder.Build(tsmt);
            }
            else if (queryParams != null && queryParams.Count > 0)
            {
                // In the parameter case, the statement is built with unquoted identifiers. It is
                // built from the query's own parsed statement, not from any rewritten copy.
                SqlBuilder builder = SqlBuilder.CreateBuilder(HanaDialect.Instance);
                builder.SetBuildOptions(HanaDialect.UnquotedOptions);
                sql = builder.Build(sqlQuery.GetQuery().GetStatement());
            }

            // When maxRows is 2, the SQL already built is parsed again and given a limit of 0, so
            // the query returns no rows.
            if (maxRows == 2)
            {
                if (sqlQuery.GetQuery().GetStatement() != null)
                {
                    SqlBuilder builder = SqlBuilder.CreateBuilder(HanaDialect.Instance);
                    // Call the parser again since the statement modified
                    SqlParser parser = SqlParser.Parse(sql);
                    builder.SetStatement(parser.GetStatement());
                    builder.SetLimitOrTop(new SqlValueExpression(SqlValueType.NUMBER, "0"), null);
                    sql = builder.Build();
                }
            }

            HanaCommandBase resultSet = null;

            // The command is prepared first, because each argument is converted against the
            // parameter description the server returns for that index.
            if (queryParams != null && queryParams.Size() > 0)
            {
                HanaPreparedCommand pstmt = new HanaPreparedCommand(hanaConnection, sql, charset);
                pstmt.Prepare();
                for (int i = 0; i < queryParams.Size(); i++)
                {
                    ConvertedParameter bv = ConvertParameter(queryParams.Get(i), pstmt.GetParameter(i));
                    pstmt.SetParameter(i, bv.Value, bv.TypeCode);
                }
                resultSet = pstmt;
            }
            else
            {
                resultSet = new HanaQueryCommand(sql, hanaConnection, charset);
            }
            return resultSet.ExecuteResultSet();
        }

        /// <summary>
        /// Applies only in non-ODBC mode, when the FROM clause is a table-valued function named
        /// NativeQuery. The query must be a bare SELECT * with exactly one argument and no WHERE,
        /// join, GROUP BY, HAVING, ORDER BY, WITH, LIMIT or OFFSET. Anything else throws.
        /// </summary>
        private void ValidateNativeQuery(SQLQuery sqlQuery)
        {
            if (!isOdbc && sqlQuery.GetQuery() != null
                && sqlQuery.GetQuery().GetSelect() != null
                && sqlQuery.GetQuery().GetSelect().GetTable() != null
                && sqlQuery.GetQuery().GetSelect().GetTable().IsFunctionValueTable()
                && StringUtil.StringIsSame(sqlQuery.GetQuery().GetSelect().GetTable().GetName(), "NativeQuery"))
            {
                SqlQueryStatement selectStmt = sqlQuery.GetQuery().GetSelect();
                if (selectStmt is SqlSelectStatement
                    && selectStmt.GetCriteria() == null
                    && !selectStmt.IsJoinQuery()
                    && selectStmt.GetColumns().Size() == 1
                    && selectStmt.IsAsteriskQuery()
                    && (selectStmt.GetGroupBy() == null || selectStmt.GetGroupBy().Size() == 0)
                    && ((SqlSelectStatement)selectStmt).GetHavingClause() == null
                    && (selectStmt.GetOrderBy() == null || selectStmt.GetOrderBy().Size() == 0)
                    && (selectStmt.GetWithClause() == null || selectStmt.GetWithClause().Size() == 0)
                    && selectStmt.GetLimitExpr() == null && selectStmt.GetOffsetExpr() == null
                    && selectStmt.GetTable().GetTableValueFunction().GetValues().Size() == 1)
                {
                    // The argument's value replaces the whole query and is parsed as a SELECT.
                    // Example: SELECT * FROM NativeQuery('SELECT A FROM T') runs SELECT A FROM T.
                    string query = selectStmt.GetTable().GetTableValueFunction().GetValues().Get(0).Evaluate().GetValueAsString("");
                    sqlQuery.SetQuery(new SqlParser(query, null, StatementType.SELECT));
                    return;
                }
                throw new Exception("The query cannot be executed. When NativeQuery is used, only SELECT * FROM NativeQuery() is allowed.");
            }
        }

        /// <summary>
        /// An open session is tested by querying its version. Otherwise a temporary session is
        /// connected and authenticated with SCRAM, whatever AuthScheme is set. The finally block
        /// always disconnects that temporary session. Any failure is rethrown with the message
        /// prefixed.
        /// </summary>
        public void TestConnection()
        {
            HanaSession conn = null;
            try {
                if (hanaConnection != null && hanaConnection.IsConnected())
                {
                    GetVersion();
                    return;
                }

                HanaConnectionSettings connectionProperties = HanaConnectionSettings.FromConnection(connection);
                conn = new HanaSession(connectionProperties.Server, connectionProperties.Port, connectionProperties);
                conn.SetDataConnection(connection);
                conn.Connect();

                new HanaScramAuthStep(conn, connectionProperties).RunAuthentication();
                // This version query uses the temporary session just authenticated.
                GetVersion(conn);
            }
            catch (Exception e)
            {
                throw new Exception("Test connection failed, error: " + StringUtil.GetExceptionMessage(e));
            }
            finally
            {
                if (conn != null)
                {
                    conn.Disconnect();
                }
            }
        }

        private string GetVersion()
        {
            return GetVersion(hanaConnection);
        }

        /// <summary>
        /// Returns the first column of the first row as a string, or null when there is no row. The
        /// reader is closed in every case.
        /// </summary>
        private string GetVersion(HanaSession session)
        {
            IResultSet reader = null;
            try
            {
                reader = new HanaQueryCommand("SELECT VERSION FROM SYS.M_DATABASE;", session, charset).ExecuteResultSet();
                if (reader.Next())
                {
                    return (string)reader.GetValue(0);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Authentication must finish before any statement runs. The schema is set next, and the
        /// database name is resolved last, using the authenticated session.
        /// </summary>
        public void Connect()
        {
            HanaConnectionSettings connectionProperties = HanaConnectionSettings.FromConnection(connection);

            hanaConnection = new HanaSession(connectionProperties.Server, connectionProperties.Port, connectionProperties);
            hanaConnection.SetLogger(connection.GetLogger());
            hanaConnection.SetDataConnection(connection);
            hanaConnection.Connect();

            HanaAuthenticationStep authenticator = null;
            // Only "Password" and "OKTA" are accepted. OKTA also needs the connection to be a
            // DataConnection.
            if (StringUtil.StringIsSame("Password", connectionProperties.AuthScheme))
            {
                authenticator = new HanaScramAuthStep(hanaConnection, connectionProperties);
            }
            else if (StringUtil.StringIsSame("OKTA", connectionProperties.AuthScheme))
            {
                if (connection is DataConnection)
                {
                    authenticator = new HanaSamlAuthStep(connectionProperties, (DataConnection)connection);
                }
                else
                {
                    throw new EvaluationException("HanaDataContext", "Invalid connection.");
                }
            }
            else
            {
                throw new EvaluationException("HanaDataContext", "This authScheme is not supported.");
            }
            authenticator.RunAuthentication();
            // The authenticator may hand back a different session, so the field is reassigned from
            // it.
            hanaConnection = authenticator.GetSession();

            if (!StringUtil.IsEmpty(connectionProperties.Schema))
            {
                // Double quotes in the schema name are doubled, so the name stays a single quoted
                // identifier.
                HanaCommandBase statement = new HanaQueryCommand("SET SCHEMA \"" + connectionProperties.Schema.Replace("\"", "\"\"") + "\"", hanaConnection, charset);
                IResultSet reader = null;
                try
                {
                    reader = statement.ExecuteResultSet();
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            // Set the property only if not already set
            if (StringUtil.IsEmpty(connectionProperties.Database))
            {
                // retrieve it from m_databases
                HanaCommandBase statement = new HanaQueryCommand("SELECT DATABASE_NAME FROM \"M_DATABASES\"", hanaConnection, charset);
                IResultSet reader = null;
                try
                {
                    reader = statement.ExecuteResultSet();
                    ItemList3<string> databaseNames = new ItemList3<string>();
                    while (reader.Next())
                    {
                        databaseNames.Add((string)reader.GetValue(0, 16));
                    }
                    String databaseName;
                    // One row gives that name in upper case. Several rows give SYSTEMDB, but only
                    // when one of them is exactly "SYSTEMDB". No rows, or several without it,
                    // throw.
                    if (databaseNames.Length() == 1)
                    {
                        databaseName = databaseNames.Get(0).ToUpper();
                    }
                    else if (databaseNames.Length() > 1 && databaseNames.IndexOf("SYSTEMDB") > -1)
                    {
                        databaseName = "SYSTEMDB";
                    }
                    else
                    {
                        throw new EvaluationException("ODBC Failure", "Unable to determine which database is connected");
                    }
                    // The name is written back in three places: the settings object, the session,
                    // and the connection's "database" property.
                    connectionProperties.Database = databaseName;
                    hanaConnection.SetDatabaseName(databaseName);
                    connection.SetConnectionProperty("database", databaseName);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        public void Disconnect()
        {
            if (hanaConnection != null)
            {
                hanaConnection.Disconnect();
            }
        }

        public void Reset()
        {
        }

        public EvdeFen.Sql.IDataAccess GetNext()
        {
            return null;
        }

        public void CancelQuery(EvdeFen.Sql.IDataStatement stmt)
        {
        }

        /// <summary>
        /// The manager is bound to the session and charset in effect at the first AddBatch call.
        /// </summary>
        public void AddBatch(EvdeFen.Sql.IDataStatement stmt, EvdeFen.Sql.SqlParser cmd)
        {
            CheckClosed(hanaConnection);
            if (batchMgr == null)
            {
                batchMgr = new BatchOperationManager(hanaConnection, charset);
            }
            batchMgr.AddBatch(stmt, cmd);
        }

        public void AddBatch(EvdeFen.Sql.IDataStatement stmt, EvdeFen.Sql.SqlParser cmd, EvdeFen.Sql.QueryParameterCollection queryParams)
        {
            CheckClosed(hanaConnection);
            if (batchMgr == null)
            {
                batchMgr = new BatchOperationManager(hanaConnection, charset);
            }
            batchMgr.AddBatch(stmt, cmd, queryParams);
        }

        public void ClearBatch()
        {
            if (batchMgr != null)
            {
                batchMgr.ClearBatch();
            }
        }

        /// <summary>
        /// Without any queued batch, this returns an empty array. The connection is still checked
        /// first.
        /// </summary>
        public int[] ExecuteBatch()
        {
            CheckClosed(hanaConnection);
            if (batchMgr != null)
            {
                return batchMgr.ExecuteBatch();
            }
            return new int[0];
        }

        public int GetBatchAffectedRows(int inx)
        {
            if (batchMgr != null)
            {
                return batchMgr.GetBatchAffectedRows(inx);
            }
            return 0;
        }

        public Exception GetBatchError(int inx)
        {
            if (batchMgr != null)
            {
                return batchMgr.GetBatchError(inx);
            }
            return null;
        }

        public int GetBatchCount()
        {
            if (batchMgr != null)
            {
                return batchMgr.GetBatchCount();
            }
            return 0;
        }

        public void SetContextVariable(string name, string value)
        {
        }

        public IResultSet GetRelationalCatalogs(String filter)
        {
            return null;
        }

        public IResultSet GetRelationalUsers(String filter)
        {
            return null;
        }

        public void ChangeCatalog(String catalog)
        {
            ILogger logger = connection.GetLogger();
            if (logger != null)
            {
                logger.Log(3, "DataContext", "Catalog cannot be changed");
            }
        }

        public PrimaryKeyInfo[] GetPrimaryKeys(String catalog, String schema, String table)
        {
            CheckClosed(hanaConnection);
            MetadataProvider metaMetadata = new MetadataProvider(hanaConnection, charset, columnMapping);
            HanaConnectionSettings properties = HanaConnectionSettings.FromConnection(connection);
            metaMetadata.SetOptions(properties);
            if (catalog == null)
            {
                catalog = properties.Database;
            }
            return metaMetadata.GetPrimaryKeys(catalog, schema, table);
        }

        /// <summary>
        /// Direction 1 asks for imported keys. Any other value asks for exported keys.
        /// </summary>
        public ForeignKeyInfo[] GetForeignKeys(String catalog, String schema, String table, int direction)
        {
            CheckClosed(hanaConnection);
            MetadataProvider metaMetaData = new MetadataProvider(hanaConnection, charset, columnMapping);
            if (direction == 1)
            {
                return metaMetaData.GetImportedKeys(catalog, schema, table);
            }
            return metaMetaData.GetExportedKeys(catalog, schema, table);
        }

        /// <summary>
        /// The target family is taken from the parameter type the server described. The value's own
        /// type is used only for the checks inside each branch. Numeric targets turn a bool into a
        /// short 1 or 0, and a parameter of type 11 aimed at type 2 is sent as type 2. Time, date
        /// and timestamp targets use the described type and parse string values. A ReadableStream
        /// is read fully into bytes only for targets in neither family.
        /// </summary>
        internal static ConvertedParameter ConvertParameter(QueryParameter qp, ParameterInfo descT)
        {
            int rsType = MetadataProvider.ToHanaTypeCode(qp.GetDataType());
            object value = qp.GetOriginalValue();

            if (MetadataProvider.IsNumericFamily(descT.dataType))
            {
                if (value is bool)
                {
                    value = (short)(((bool)value) ? 1 : 0);
                }
                else if (descT.dataType == 2 && qp.GetDataType() == 11)
                {
                    rsType = 2;
                }
            }
            else if (MetadataProvider.IsTimeType(descT.dataType) || MetadataProvider.IsDateType(descT.dataType)
                || MetadataProvider.IsTimestampType(descT.dataType))
            {
                rsType = descT.dataType;
                if (value is String)
                {
                    value = DateTimeValue.Parse((String)value);
                }
            }
            else if (value is ReadableStream)
            {
                value = ValueCodec.ReadAllBytes(qp);
            }

            ConvertedParameter bv = new ConvertedParameter();
            bv.TypeCode = rsType;
            bv.Value = value;
            return bv;
        }
    }

    /// <summary>
    /// Holds the type code and value that ConvertParameter hands to SetParameter.
    /// </summary>
    internal sealed class ConvertedParameter
    {
        public int TypeCode;
        public Object Value;

        public ConvertedParameter()
        {
        }
    }
}
