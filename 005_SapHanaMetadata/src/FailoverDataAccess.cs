/*
 * Decorates an inner data access so that a failing call can move to another cluster server. When a
 * FailoverConnection is attached and a call to inner throws, connection.ShouldFailover is asked.
 * If it reports a switch, inner is disconnected and reconnected, and the call is repeated once
 * with the same arguments; a second failure propagates. With no connection attached, calls go
 * straight to inner. OnUnavailable is the push path: it turns an unavailable notice into a
 * synthetic disconnect and, when no switch happens, tells the listener.
 */
using System;

using EvdeFen.Sql;

namespace SapHana.Metadata {
    /**
     * Follows the DataAccess Interface. When a method is called, calls the real method if no exception occurs.
     * Otherwise, modifies the context and issues the query again.
     */
    internal class FailoverDataAccess : IDataAccess, IRelationalDataAccess, IServerUnavailableListener {
        /// <summary>
        /// The wrapped access every call ends in. It is never reassigned in this class: failover
        /// reuses the same object and only cycles its connection.
        /// </summary>
        private IDataAccess inner;
        /// <summary>
        /// When null, most methods call inner directly with no failover step, and Reset then does
        /// nothing at all.
        /// </summary>
        private FailoverConnection connection;
        /// <summary>
        /// Receives the lost-connection notice in OnUnavailable; with no listener, the notice is
        /// ignored altogether.
        /// </summary>
        private ConnectionLostListener listener;

        public void OnUnavailable() {
            if(this.listener != null) {
                // The synthetic exception is a dBK, so ShouldFailover's chain walk stops on it at
                // once and tries SwitchServer whenever cluster mode is on. A false result,
                // including when cluster mode is off, leads to the listener's aba call.
                Exception e = new dBK("ClusterConnection", "Connection disconnected, reason: fireUnavailable");
                if(!this.connection.ShouldFailover(e, this.inner)) {
                    try {
                        this.listener.aba();
                    } catch(Exception w) {
                        if(this.connection.GetLogger() != null) {
                            // A failure in the listener is logged at level 2 and swallowed, so
                            // OnUnavailable does not throw from this call.
                            this.connection.GetLogger().Log(2, "[ClusterDataContext]", "Failed to disconnect the DataConnection, error: " + StringUtil.aMI(w));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the wrapped access itself, bypassing the failover handling.
        /// </summary>
        public IDataAccess GetNext() => this.inner;

        public int GetIsolationLevel() {
            if(this.connection != null) {
                try {
                    return inner.GetIsolationLevel();
                } catch(Exception w) {
                    // The same pattern holds in the methods below. Exactly one retry is made, on a
                    // freshly reconnected inner. If ShouldFailover returns false, the bare throw
                    // rethrows the original exception with its stack trace intact.
                    if(this.connection.ShouldFailover(w, this.inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetIsolationLevel();
                    }
                    throw;
                }
            } else {
                return inner.GetIsolationLevel();
            }
        }

        public bool GetAutoCommit() {
            if(this.connection != null) {
                try {
                    return inner.GetAutoCommit();
                } catch(Exception e) {
                    // The auto-commit flag is read again from the reconnected inner, not from
                    // anything cached before the failure.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetAutoCommit();
                    }
                    throw;
                }
            } else {
                return inner.GetAutoCommit();
            }
        }

        public CatalogInfo[] GetCatalogs() {
            if(this.connection != null) {
                try {
                    return inner.GetCatalogs();
                } catch(Exception e) {
                    // The first call threw, so no partial catalog list exists; the value returned
                    // comes wholly from the retry.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetCatalogs();
                    }
                    throw;
                }
            } else {
                return inner.GetCatalogs();
            }
        }

        public SchemaInfo[] GetSchemas(string pattern) {
            if (this.connection != null) {
                try {
                    return this.inner.GetSchemas(pattern);
                } catch (Exception e) {
                    if (this.connection.ShouldFailover(e, this.inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetSchemas(pattern);
                    }
                    throw;
                }
            } else {
                return inner.GetSchemas(pattern);
            }
        }

        public TableInfo[] GetTables(string schemaPattern, string tableNamePattern, string tableType, string[] tableColumns) {
            if(connection != null) {
                try {
                    return inner.GetTables(schemaPattern, tableNamePattern, tableType, tableColumns);
                } catch(Exception e) {
                    // The same four arguments, including tableColumns, go unchanged to the retry.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetTables(schemaPattern, tableNamePattern, tableType, tableColumns);
                    }
                    throw;
                }
            } else {
                return inner.GetTables(schemaPattern, tableNamePattern, tableType, tableColumns);
            }
        }

        public ColumnInfo[] GetColumns(string schemaPattern, string tableNamePattern, string columnNamePattern, string tableType) {
            if (this.connection != null) {
                try {
                    return this.inner.GetColumns(schemaPattern, tableNamePattern, columnNamePattern, tableType);
                } catch(Exception e) {
                    // Column lookups retry with the same four patterns, so a null pattern stays
                    // null on the second attempt.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetColumns(schemaPattern, tableNamePattern, columnNamePattern, tableType);
                    }
                    throw;
                }
            } else {
                return inner.GetColumns(schemaPattern, tableNamePattern, columnNamePattern, tableType);
            }
        }

        public IndexInfo[] GetIndexes(string schemaName, string tableName, string indexName) {
            if(connection != null) {
                try {
                    return inner.GetIndexes(schemaName, tableName, indexName);
                } catch(Exception e) {
                    // Index, procedure, function and parameter lookups here and below follow the
                    // same single-retry pattern with unchanged arguments.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetIndexes(schemaName, tableName, indexName);
                    }
                    throw;
                }
            } else {
                return inner.GetIndexes(schemaName, tableName, indexName);
            }
        }

        public SpInfo[] GetProcedures(string schemaName, string procedureNamePattern, string procedureTypePattern) {
            if(connection != null) {
                try {
                    return inner.GetProcedures(schemaName, procedureNamePattern, procedureTypePattern);
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetProcedures(schemaName, procedureNamePattern, procedureTypePattern);
                    }
                    throw;
                }
            } else {
                return inner.GetProcedures(schemaName, procedureNamePattern, procedureTypePattern);
            }
        }

        public SpParameterInfo[] GetProcedureParameters(string schemaName, string procedureNamePattern, string procedureTypePattern) {
            if(connection != null) {
                try {
                    return inner.GetProcedureParameters(schemaName, procedureNamePattern, procedureTypePattern);
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetProcedureParameters(schemaName, procedureNamePattern, procedureTypePattern);
                    }
                    throw;
                }
            } else {
                return inner.GetProcedureParameters(schemaName, procedureNamePattern, procedureTypePattern);
            }
        }

        public SpInfo[] GetFunctions(string schemaName, string functionNamePattern, string functionTypePattern) {
            if(connection != null) {
                try {
                    return inner.GetFunctions(schemaName, functionNamePattern, functionTypePattern);
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetFunctions(schemaName, functionNamePattern, functionTypePattern);
                    }
                    throw;
                }
            } else {
                return inner.GetFunctions(schemaName, functionNamePattern, functionTypePattern);
            }
        }

        public SpParameterInfo[] GetFunctionParameters(string schemaName, string functionNamePattern, string functionTypePattern) {
            if(connection != null) {
                try {
                    return inner.GetFunctionParameters(schemaName, functionNamePattern, functionTypePattern);
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetFunctionParameters(schemaName, functionNamePattern, functionTypePattern);
                    }
                    throw;
                }
            } else {
                return inner.GetFunctionParameters(schemaName, functionNamePattern, functionTypePattern);
            }
        }

        public IDataStatement CreateStatement(SQLQuery query) {
            // Unlike its neighbours, this method tests inner rather than connection and returns
            // null when no inner is set.
            if(inner != null) {
                try {
                    return inner.CreateStatement(query);
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.CreateStatement(query);
                    }
                    throw;
                }
            }
            return null;
        }

        public PreparedResult PrepareQuery(IDataStatement statement) {
            if(connection != null) {
                try {
                    return inner.PrepareQuery(statement);
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        // The statement made before the reconnect is closed and rebuilt from its
                        // query through this class's CreateStatement, which has its own failover
                        // step, before the single retry.
                        statement.Close();
                        statement = CreateStatement(statement.GetQuery());
                        return inner.PrepareQuery(statement);
                    }
                    throw;
                }
            } else {
                return inner.PrepareQuery(statement);
            }
        }

        public IResultSet ExecuteQuery(IDataStatement stmt, QueryParameterCollection pc, int fs) {
            if(connection != null) {
                try {
                    return inner.ExecuteQuery(stmt, pc, fs);
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        // For example, if stmt fails and ShouldFailover returns true, inner
                        // reconnects, stmt is closed, a new statement for stmt.GetQuery() is
                        // created, and it runs with the same pc and fs.
                        stmt.Close();
                        stmt = CreateStatement(stmt.GetQuery());
                        return inner.ExecuteQuery(stmt, pc, fs);
                    }
                    throw;
                }
            } else {
                return inner.ExecuteQuery(stmt, pc, fs);
            }
        }

        public void TestConnection() {
            if(connection != null) {
                try {
                    inner.TestConnection();
                } catch(Exception e) {
                    // The retry is a Disconnect followed straight away by a second TestConnection,
                    // with no Connect in between.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.TestConnection();
                    } else {
                        throw;
                    }
                }
            } else {
                inner.TestConnection();
            }
        }

        public void Connect() {
            if(connection != null) {
                try {
                    inner.Connect();
                } catch(Exception e) {
                    // For Connect itself, the retry is a disconnect followed by a second Connect.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                    } else {
                        throw;
                    }
                }
            } else {
                inner.Connect();
            }
        }

        public void Disconnect() {
            // Disconnect is never retried; a failure propagates to the caller.
            if(inner != null) {
                inner.Disconnect();
            }
        }

        public void Reset() {
            // With a connection attached, a null inner is skipped inside the try. The retry is
            // Disconnect then Reset, with no Connect.
            if(connection != null) {
                try {
                    if(inner != null) {
                        inner.Reset();
                    }
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Reset();
                    } else {
                        throw;
                    }
                }
            }
        }

        public void SetAutoCommit(bool autoCommit) {
            if(connection != null) {
                try {
                    inner.SetAutoCommit(autoCommit);
                } catch(Exception e) {
                    // The setting is applied again on the reconnected inner.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        inner.SetAutoCommit(autoCommit);
                    } else {
                        throw;
                    }
                }
            } else {
                inner.SetAutoCommit(autoCommit);
            }
        }

        public void BeginTransaction() {
            if(connection != null) {
                try {
                    inner.BeginTransaction();
                } catch(Exception e) {
                    // The transaction is opened again on the reconnected inner.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        inner.BeginTransaction();
                    } else {
                        throw;
                    }
                }
            } else {
                inner.BeginTransaction();
            }
        }

        public void CommitTransaction() {
            if(connection != null) {
                try {
                    inner.CommitTransaction();
                } catch (Exception e) {
                    // The commit is issued again after reconnecting, with no BeginTransaction in
                    // between.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        inner.CommitTransaction();
                    } else {
                        throw;
                    }
                }
            } else {
                inner.CommitTransaction();
            }
        }

        public void RollbackTransaction() {
            if(connection != null) {
                try {
                    inner.RollbackTransaction();
                } catch(Exception e) {
                    // Likewise, the rollback is issued again after reconnecting, with no
                    // BeginTransaction in between.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        inner.RollbackTransaction();
                    } else {
                        throw;
                    }
                }
            } else {
                inner.RollbackTransaction();
            }
        }

        public void SetIsolationLevel(int level) {
            if(connection != null) {
                try {
                    inner.SetIsolationLevel(level);
                } catch(Exception e) {
                    // The requested isolation level is set again on the reconnected inner.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        inner.SetIsolationLevel(level);
                    } else {
                        throw;
                    }
                }
            } else {
                inner.SetIsolationLevel(level);
            }
        }

        public void CancelQuery(IDataStatement stmt) {
            if(connection != null) {
                try {
                    inner.CancelQuery(stmt);
                } catch(Exception e) {
                    // The same stmt object is passed to the retry; unlike in PrepareQuery and
                    // ExecuteQuery, it is not rebuilt.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        inner.CancelQuery(stmt);
                    } else {
                        throw;
                    }
                }
            } else {
                inner.CancelQuery(stmt);
            }
        }

        public IResultSet GetRelationalCatalogs(string pattern) {
            if(connection != null) {
                try {
                    // When inner is not relational, null is returned, both here and on the
                    // failover path after reconnecting.
                    if(inner is IRelationalDataAccess) {
                        return ((IRelationalDataAccess) inner).GetRelationalCatalogs(pattern);
                    }
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        // The type test is repeated after reconnecting, even though inner is the
                        // same object.
                        if(inner is IRelationalDataAccess) {
                            return ((IRelationalDataAccess) inner).GetRelationalCatalogs(pattern);
                        }
                    } else {
                        throw;
                    }
                }
            } else if (inner is IRelationalDataAccess) {
                return ((IRelationalDataAccess) inner).GetRelationalCatalogs(pattern);
            }
            return null;
        }

        public IResultSet GetRelationalUsers(string pattern) {
            if(connection != null) {
                try {
                    if(inner is IRelationalDataAccess) {
                        return ((IRelationalDataAccess) inner).GetRelationalUsers(pattern);
                    }
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        if(inner is IRelationalDataAccess) {
                            return ((IRelationalDataAccess) inner).GetRelationalUsers(pattern);
                        }
                    } else {
                        throw;
                    }
                }
            } else if (inner is IRelationalDataAccess) {
                return ((IRelationalDataAccess) inner).GetRelationalUsers(pattern);
            }
            return null;
        }

        public void ChangeCatalog(string catalog) {
            // ChangeCatalog has no failover step and does nothing when inner is not relational.
            if(inner is IRelationalDataAccess) {
                ((IRelationalDataAccess) inner).ChangeCatalog(catalog);
            }
        }

        public PrimaryKeyInfo[] GetPrimaryKeys(string catalogName, string schemaName, string tableName) {
            if(connection != null) {
                try {
                    // Key lookups follow the same single-retry pattern with unchanged arguments.
                    return inner.GetPrimaryKeys(catalogName, schemaName, tableName);
                } catch(Exception e) {
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetPrimaryKeys(catalogName, schemaName, tableName);
                    }
                    throw;
                }
            } else {
                return inner.GetPrimaryKeys(catalogName, schemaName, tableName);
            }
        }

        public ForeignKeyInfo[] GetForeignKeys(string catalogName, string schemaName, string tableName, int direction) {
            if(connection != null) {
                try {
                    return inner.GetForeignKeys(catalogName, schemaName, tableName, direction);
                } catch(Exception e) {
                    // direction is passed through unchanged on both attempts.
                    if(connection.ShouldFailover(e, inner)) {
                        inner.Disconnect();
                        inner.Connect();
                        return inner.GetForeignKeys(catalogName, schemaName, tableName, direction);
                    }
                    throw;
                }
            } else {
                return inner.GetForeignKeys(catalogName, schemaName, tableName, direction);
            }
        }
    }
}
