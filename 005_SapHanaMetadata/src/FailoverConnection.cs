/*
 * Wraps another connection, forwarding nearly every call to it, and adds multi-server failover.
 * Setting Server or Port to a list of more than one entry stores the list locally and enables
 * cluster mode instead of passing it on; GetConnectionProperty then reports the pair at
 * serverIndex. ShouldFailover decides from an exception whether to move on, and SwitchServer
 * advances serverIndex around the list, testing each candidate through the given data access.
 * OnDisconnected records a pending disconnect that a later ShouldFailover can act on, and a
 * successful switch clears it.
 */
using System;

using EvdeFen.Sql;

namespace SapHana.Metadata {
    internal class FailoverConnection : ConnectionWrapper, IDataConnection, IFailoverCapable, ITcpClientEvents {
        /// <summary>
        /// The wrapped connection; forwarded calls and the logger all come from it.
        /// </summary>
        private ConnectionWrapper inner;
        /// <summary>
        /// Index into servers and ports, moved only by SwitchServer. Both lists are read at this
        /// same index, so their entries must line up one to one.
        /// </summary>
        private int serverIndex;
        /// <summary>
        /// Set by SetConnectionProperty when either list gets entries, and never cleared in this
        /// class. While it is false, ShouldFailover returns false and Server and Port reads go to
        /// inner.
        /// </summary>
        private bool clusterEnabled;
        private ItemList3<string> ports;
        private ItemList3<string> servers;
        /// <summary>
        /// Set by OnDisconnected and cleared after a successful switch; it lets ShouldFailover
        /// switch servers even when the exception at hand carries no dBK.
        /// </summary>
        private Exception lastDisconnect;

        public bool ShouldFailover(Exception e, IDataAccess access) {
            if(!clusterEnabled) {
                return false;
            }
            Exception ex = e;
            // Walks the InnerException chain from e. It stops at the first dBK, or at a
            // ConnectionException when e's own message, lowercased, contains "actively refused";
            // reaching the end of the chain leaves ex null.
            while(ex != null && !(ex is dBK)) {
                if(ex is dBK || ex is ConnectionException && e.Message.ToLower().Contains("actively refused")) {
                    break;
                }
                ex = ex.InnerException;
            }
            // For example, an exception wrapping a dBK stops on the wrapped dBK and switches at
            // once. An exception with no dBK in its chain switches only if a dBK from
            // OnDisconnected is still pending, and that stored exception is the one logged.
            if(ex != null) {
                return SwitchServer(e, access);
            } else {
                return (this.lastDisconnect != null && this.lastDisconnect is dBK && SwitchServer(this.lastDisconnect, access));
            }
        }

        public string GetCatalogName() => this.inner.GetCatalogName();

        public string GetSchemaName() => this.inner.GetSchemaName();

        public ItemList3<string> ListConnectionPropertyNames() => this.inner.ListConnectionPropertyNames();

        public IDataAccess GetPrimaryAccess() => this.inner.GetPrimaryAccess();

        public IDataAccess GetSecondaryAccess() => this.inner.GetSecondaryAccess();

        public ConnectionDetails GetConnectionInfo() => this.inner.GetConnectionInfo();

        public DbCommandRunner OpenConnection(bool b) => this.inner.OpenConnection(b);

        public ConnectionDataSource GetDataSource() => this.inner.GetDataSource();

        /// <summary>
        /// In cluster mode, Server and Port come from the local lists at serverIndex; every other
        /// key, and every key in single-server mode, comes from inner.
        /// </summary>
        public string GetConnectionProperty(string key) {
            if(this.clusterEnabled) {
                if(StringUtil.SD(key, "Server")) {
                    return this.servers.Mr(this.serverIndex);
                }
                if(StringUtil.SD(key, "Port"))
                    return this.ports.Mr(this.serverIndex);
            }
            return this.inner.GetConnectionProperty(key);
        }

        public object GetOptionValue(DbOptions dbkey) => this.inner.GetOptionValue(dbkey);

        public bool GetBoolProperty(string key, bool value) => this.inner.GetBoolProperty(key, value);

        public int GetIntProperty(string key, int value) => this.inner.GetIntProperty(key, value);

        public string GetStringOption(DbOptions dbkey, string database) => this.inner.GetStringOption(dbkey, database);

        public bool GetBoolOption(DbOptions dbkey, bool database) => this.inner.GetBoolOption(dbkey, database);

        public int GetIntOption(DbOptions dbkey, int database) => this.inner.GetIntOption(dbkey, database);

        public bool IsConnectionPropertySet(string key) => this.inner.IsConnectionPropertySet(key);

        public string GetDriverName() => this.inner.GetDriverName();

        public string[] GetStringArrayOption(DbOptions dbkey, string[] database) => this.inner.GetStringArrayOption(dbkey, database);

        public SourceDataTimeFormats GetDateTimeFormats() => this.inner.GetDateTimeFormats();

        public ResultSetMode GetQueryBuilder() => this.inner.GetQueryBuilder();

        public ResultSetMode GetStatementFormatter() => this.inner.GetStatementFormatter();

        public void SetConnectionProperty(string key, string value) {
            if(StringUtil.SD(key, "Server")) {
                // Only a value that PQ turns into more than one piece is kept here, and then the
                // property is not passed to inner; a single piece falls through to
                // inner.SetConnectionProperty. For example, Server set to two hosts fills servers
                // and turns cluster mode on, while a single host leaves any existing list and mode
                // unchanged.
                string[] a = StringUtil.PQ(value, true, ",");
                if (a.Length > 1) {
                    this.servers = new ItemList3<string>();
                    for(int i = 0; i < a.Length; i++) {
                        this.servers.Add(a[i]);
                    }
                    if(!this.clusterEnabled && this.servers.Sl() > 0) {
                        this.clusterEnabled = true;
                    }
                    return;
                }
            } else if(StringUtil.SD(key, "Port")) {
                string[] a = StringUtil.PQ(value, true, ",");
                if(a.Length > 1) {
                    this.ports = new ItemList3<string>();
                    for(int i = 0; i < a.Length; i++) {
                        this.ports.Add(a[i]);
                    }
                    if(!this.clusterEnabled && this.ports.Sl() > 0) {
                        this.clusterEnabled = true;
                    }
                    return;
                }
            }
            this.inner.SetConnectionProperty(key, value);
        }

        public CatalogInfo[] GetCatalogs() => this.inner.GetCatalogs();

        public SchemaInfo[] GetSchemas(string pattern) => this.inner.GetSchemas(pattern);

        public TableInfo[] GetTables(string schemaPattern, string tableNamePattern, string tableType) => this.inner.GetTables(schemaPattern, tableNamePattern, tableType);

        public TableInfo[] GetViews(string schemaPattern, string viewNamePattern, string tableType) => this.inner.GetViews(schemaPattern, viewNamePattern, tableType);

        public ColumnInfo[] GetColumns(string schemaPattern, string tableNamePattern, string columnNamePattern) => this.inner.GetColumns(schemaPattern, tableNamePattern, columnNamePattern);

        public SpInfo[] GetProcedures(string schemaPattern, string spNamePattern, string spType) => this.inner.GetProcedures(schemaPattern, spNamePattern, spType);

        public SpParameterInfo[] GetProcedureParameters(string schemaName, string procedureNamePattern, string procedureTypePattern) => this.inner.GetProcedureParameters(schemaName, procedureNamePattern, procedureTypePattern);

        public object GetDbOption(DbOptions dbOption) => inner.GetDbOption(dbOption);

        public FormulaEvaluationContext GetFormulaContext() => this.inner.GetFormulaContext();

        public NormalizationOption GetNormalizationOption() => this.inner.GetNormalizationOption();

        public IFormulaBuilder GetFormulaBuilder() => this.inner.GetFormulaBuilder();

        public void RegisterFunction(IFunction f) => this.inner.RegisterFunction(f);

        public IFunctionResolver GetFunctionResolver(SqlStatement statement) => this.inner.GetFunctionResolver(statement);

        public IQueryEvaluation GetQueryEvaluation() => this.inner.GetQueryEvaluation();

        public ConnectionTransactionScope GetTransactionScope() => this.inner.GetTransactionScope();

        public object GetService(Type clazz) => inner.GetService(clazz);

        [Obsolete]
        public void WriteLog(string name, int level, string module, string args)
            => inner.WriteLog(name, level, module, args);

        public void aY(int priority, LogCategory module, string fmt, params object[] args)
            => inner.aY(priority, module, fmt, args);

        public void Flush() {}

        public void OnOptionChanged(string actionId, string action, string dataset) {}

        public IndexMap<string, ColumnList> GetParameterMap(SqlStatement statement)
            => inner.GetParameterMap(statement);

        public ConnectionSessionState GetSessionState() => this.inner.GetSessionState();

        /// <summary>
        /// Returns 0 instead of forwarding to inner, just as GetConnectionState returns null and
        /// Flush, OnClosing and most TCP callbacks do nothing.
        /// </summary>
        public uint GetCommandTimeout() => 0;

        public DataConnection GetPrimaryConnection() => inner.GetPrimaryConnection();

        public void OnClosing() {}

        public TransportState GetConnectionState() => null;

        public ItemList3<string> GetPropertyValues(string query)
            => inner.GetPropertyValues(query);

        public ILogger GetLogger() => inner.GetLogger();

        public void OnConnected(int level, string message) {}

        public void OnConnectionStatus(string name, int level, string message) {}

        public void DispatchData(byte[] data, bool last) {}

        public void OnDisconnected(int level, string message) {
            // Only records the event; any switch waits for the next ShouldFailover call.
            lastDisconnect = new dBK("ClusterConnection", "Connection disconnected.");
        }

        public void OnError(int level, string message) {}

        public void OnReady() {}

        public void OnServerAuthentication(byte[] data, string first, string second, string third, bool[] flags) {}

        public void OnSslStatus(string message) {}

        private bool SwitchServer(Exception e, IDataAccess access) {
            bool switched = false;
            // Tries each other index once, wrapping around: with three servers and serverIndex 1,
            // it tries 2, then 0, and stops when the index would come back to 1.
            int start = this.serverIndex;
            int next = start + 1;
            while(true) {
                // If every candidate fails, the loop ends with serverIndex on the last one tried,
                // not the starting one (0 in the example above), and false is returned.
                if(next % this.servers.Sl() != start % this.servers.Sl()) {
                    this.serverIndex = next % this.servers.Sl();
                    next++;
                    try {
                        // Any exception from the test only moves the loop on to the next
                        // candidate.
                        access.TestConnection();
                        switched = true;
                        break;
                    } catch(Exception) {
                        // ignore
                    }
                } else {
                    break;
                }
            }
            if(switched) {
                string server = this.servers.Mr(this.serverIndex);
                // The server and port are read at the new index and logged at level 2 together
                // with the triggering exception.
                string port = this.ports.Mr(this.serverIndex);
                ILogger logger = this.inner.GetLogger();
                if(logger != null)
                    logger.Log(2, LogCategory.i.J("Cluster"), "Switch to Server [{0}:{1}], caused by [{2}]", new object[] {server, port, StringUtil.aMI(e)});
            }
            if(switched) {
                // Clearing the pending disconnect keeps a later exception without a dBK from
                // triggering another switch.
                lastDisconnect = null;
            }
            return switched;
        }

        public void OnPropertySet(string message, int level) {}

        public void OnFailure(Exception e, int level) {
        }
    }
}
