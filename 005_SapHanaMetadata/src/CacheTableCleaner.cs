/*
 * Clears the cache tables sys_tables, sys_sps, sys_tablecolumns and sys_spparams on request.
 * Execute reads the CacheType (and, for column or parameter entries, a Name) from the handle,
 * stores the connection and its logger in fields, opens one data access and routes to DropTable or
 * DeleteRows. Both helpers first call TableExists, so a missing table is skipped quietly, and both
 * log and swallow their own SQL errors; Execute throws only when opening the data access fails.
 * Execute must run before either helper, since they read the connection and logger fields it sets.
 */
using System;

using EvdeFen.Sql;

namespace SapHana.Metadata {
    internal sealed class CacheTableCleaner : CommandBase {
        /// <summary>
        /// Set by Execute on each call; the helpers use it only to pick the log category, and
        /// logging is skipped while the logger is null.
        /// </summary>
        private DataConnection connection;
        private ILogger logger;

        /** Do nothing. */
        public string GetUsage() {
            return null;
        }

        /**
         * Clears a specified cache table.
         * This operation doesn't return or fetch data in the result set.
         */
        public void Execute(ConnectionHandle3 handle) {
            // CacheType selects what to clear; a value that none of the five branches below
            // matches leaves every table untouched.
            string cacheType = handle.Zj("CacheType");
            connection = (DataConnection) handle.ZT("connection");
            logger = connection.GetLogger();
            IDataAccess iDataAccess;
            try {
                // Any failure opening the data access is rethrown as an EvaluationException with
                // an empty message and the original exception attached.
                iDataAccess = connection.ll(false);
            } catch(Exception e) {
                throw new EvaluationException("", StringUtil.aMI(e), e);
            }
            // This branch is also taken when aYV holds for the type, so it drops all four tables
            // one after another; a failed drop is only logged and the next drop still runs.
            if(StringUtil.SD("ALL", cacheType) || StringUtil.aYV(cacheType)) {
                DropTable(iDataAccess, "sys_tables");
                DropTable(iDataAccess, "sys_sps");
                DropTable(iDataAccess, "sys_tablecolumns");
                DropTable(iDataAccess, "sys_spparams");
            } else if(StringUtil.SD("TABLES", cacheType)) {
                DropTable(iDataAccess, "sys_tables");
            } else if(StringUtil.SD("PROCEDURES", cacheType)) {
                DropTable(iDataAccess, "sys_sps");
            } else if(StringUtil.SD("TABLECOLUMNS", cacheType)) {
                // With a Name, only that table's rows leave the column cache; without one, the
                // whole table is dropped. For example, TABLECOLUMNS with Name ORDERS deletes the
                // rows whose TableName column equals ORDERS and leaves sys_tables intact.
                string tableName = handle.Zj("Name");
                if(StringUtil.aYV(tableName)) {
                    DropTable(iDataAccess, "sys_tablecolumns");
                } else {
                    DeleteRows(iDataAccess, "sys_tablecolumns", "TableName", tableName);
                }
            } else if(StringUtil.SD("PROCEDUREPARAMETERS", cacheType)) {
                // The same split for parameters, keyed on the ProcedureName column.
                string procedureName = handle.Zj("Name");
                if(StringUtil.aYV(procedureName)) {
                    DropTable(iDataAccess, "sys_spparams");
                } else {
                    DeleteRows(iDataAccess, "sys_spparams", "ProcedureName", procedureName);
                }
            }
        }

        // Check if the table has columns
        private bool TableExists(IDataAccess access, string tableName) {
            try {
                // Existence is inferred from the column listing: a null or empty array, or any
                // exception, counts as absent, so a table with no visible columns is treated like
                // a missing one.
                ColumnInfo[] columns = access.GetColumns(null, null, tableName, null);
                if (columns != null && columns.Length > 0) {
                    return true;
                }
            } catch (Exception) {
                return false;
            }
            return false;
        }

        private void DeleteRows(IDataAccess access, string tableName, string columnName, string value) {
            // Check if the table exists.
            if (!TableExists(access, tableName))
                return;
            IResultSet resultSet = null;
            IDataStatement statement = null;
            TextBuilder sql = new TextBuilder();
            try {
                QueryParameterCollection parameters = new QueryParameterCollection();
                // Build a query.
                sql.acM("DELETE FROM [").acM(tableName).acM("]");
                // The filter is added only when both the column name and the value fail the aYV
                // test; otherwise the statement has no filter and every row of the table is
                // deleted. The value is bound as parameter p1 instead of being passed into the SQL
                // text.
                if (!StringUtil.aYV(columnName) && !StringUtil.aYV(value)) {
                    sql.acM(" WHERE ").acM("[").acM(columnName).acM("] = @p1");
                    parameters.Add(new QueryParameter("p1", 16, value));
                }
                statement = access.CreateStatement(new SQLQuery(SqlParser.Parse(sql.ToString()), 1));
                // The result set is kept only so the finally block can close it.
                resultSet = access.ExecuteQuery(statement, parameters, 0);
                if (logger != null) {
                    logger.Log(3, LogCategory.PB.L(connection.iu()), "Cleared the cache table '{0}'.", new object[] { tableName });
                }
            } catch (Exception ex) {
                if (logger != null) {
                    logger.Log(1, LogCategory.PB.L(connection.iu()), "Unable to delete rows from the cache table '{0}'. Query:'{1}', Error: '{2}'", new object[] { tableName, sql.ToString(), StringUtil.aMI(ex) });
                }
            } finally {
                // The result set and the statement are closed in separate try blocks, so an error
                // closing the first does not leave the second open.
                try {
                    if (resultSet != null) {
                        resultSet.Close();
                    }
                } catch (Exception) {
                    // Ignore.
                }
                try {
                    if (statement != null) {
                        statement.Close();
                    }
                } catch (Exception) {
                }
            }
        }

        // Drops(deletes) a cache table.
        private void DropTable(IDataAccess access, string tableName) {
            // Check if the table exists.
            if (!TableExists(access, tableName))
                return;
            IResultSet resultSet = null;
            IDataStatement statement = null;
            TextBuilder sql = new TextBuilder();
            try {
                QueryParameterCollection parameters = new QueryParameterCollection();
                // Build a query.
                sql.acM("DROP TABLE IF EXISTS [").acM(tableName).acM("]");
                statement = access.CreateStatement(new SQLQuery(SqlParser.Parse(sql.ToString()), 1));
                // An empty parameter collection is passed because the drop statement has no
                // placeholders.
                resultSet = access.ExecuteQuery(statement, parameters, 0);
                if (logger != null) {
                    logger.Log(3, LogCategory.PB.L(connection.iu()), "Dropped the cache table '{0}'.", new object[] { tableName });
                }
            } catch (Exception ex) {
                if (logger != null) {
                    logger.Log(1, LogCategory.PB.L(connection.iu()), "Unable to drop the cache table '{0}'. Query:'{1}', Error: '{2}'", new object[] { tableName, sql.ToString(), StringUtil.aMI(ex) });
                }
            } finally {
                try {
                    if (resultSet != null) {
                        resultSet.Close();
                    }
                } catch (Exception) {
                    // Ignore.
                }
                try {
                    if (statement != null) {
                        statement.Close();
                    }
                } catch (Exception) {
                }
            }
        }
    }
}
