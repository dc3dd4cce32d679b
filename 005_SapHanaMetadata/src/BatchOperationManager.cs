/*
 * Collects a batch in one of two ways and runs it on the HANA session. Plain AddBatch queues
 * original SQL strings, which ExecuteBatch sends together as a HanaBatchCommand. The parameterized
 * AddBatch prepares one HanaProcedureCommand from the first statement and binds each later
 * parameter set to it. ExecuteBatch stores the update counts in affectedRows, which
 * GetBatchAffectedRows reads, so it must run before any per-index lookup.
 */
using System;
using EvdeFen.Sql;
namespace SapHana.Metadata {
    internal class BatchOperationManager : IBatchOperationMgr {
        public BatchOperationManager(HanaSession session, ResultSetMode mode) {
            this.session = session;
            this.mode = mode;
        }

        /// <summary>
        /// Non-null once a parameterized statement has been prepared. ClearBatch resets it, so the
        /// next parameterized AddBatch prepares again.
        /// </summary>
        private string parameterizedSql;
        private HanaSession session;
        private ResultSetMode mode;
        private HanaProcedureCommand procedureCommand;
        private int[] affectedRows;
        private ItemList3<string> batchCommands = new ItemList3<string>();
        /// <summary>
        /// Counts both queued strings and bound parameter sets.
        /// </summary>
        private int batchCount;
        public void AddBatch(IDataStatement statement, SqlParser parser) {
            this.batchCommands.Add(parser.GetOriginal());
            this.batchCount++;
        }

        public void AddBatch(IDataStatement statement, SqlParser parser, QueryParameterCollection parameters) {
            // Only the first call's parser builds the command; later calls reuse it and only bind
            // their parameters.
            if (this.parameterizedSql == null) {
                this.parameterizedSql = parser.GetOriginal();
                SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
                sqlBuilder.SetBuildOptions(HanaDialect.QuotedOptions);
                // The command text is rebuilt from the parsed statement with
                // HanaDialect.QuotedOptions rather than taken from the original text.
                string sql = sqlBuilder.Build(new SQLQuery(parser, 1).GetQuery().GetStatement());
                this.procedureCommand = new HanaProcedureCommand(this.session, sql);
                this.procedureCommand.Prepare();
            }
            this.procedureCommand.BindParameters(parameters, null);
            this.batchCount++;
        }

        public void ClearBatch() {
            this.parameterizedSql = null;
            this.batchCommands.Clear();
            this.batchCount = 0;
        }

        public int[] ExecuteBatch() {
            // Queued SQL strings take precedence; the parameter batch runs only when none are
            // queued.
            if (this.batchCommands.Sl() > 0) {
                return this.ExecuteCommandBatch();
            }
            return this.ExecuteParameterBatch();
        }

        private int[] ExecuteCommandBatch() {
            HanaBatchCommand batchCommand = new HanaBatchCommand(this.session);
            using (CollectionEnumerator<string> enumerator = this.batchCommands.i()) {
                while (enumerator.MoveNext()) {
                    string current = enumerator.get_Current();
                    batchCommand.AddBatchCommand(current);
                }
            }
            // Emptied after copying, so a repeated ExecuteBatch does not resend these strings.
            this.batchCommands.Clear();
            HanaUpdateResultSet result = (HanaUpdateResultSet)batchCommand.ExecuteResultSet();
            this.affectedRows = result.GetUpdateCounts();
            return this.affectedRows;
        }

        private int[] ExecuteParameterBatch() {
            if (this.procedureCommand == null) {
                // When nothing was prepared, an empty result is returned instead of executing.
                this.affectedRows = new int[0];
                return this.affectedRows;
            }
            HanaUpdateResultSet result = (HanaUpdateResultSet)this.procedureCommand.ExecuteResultSet();
            this.affectedRows = result.GetUpdateCounts();
            return this.affectedRows;
        }

        public int GetBatchAffectedRows(int index) {
            // Throws until ExecuteBatch has filled affectedRows, or when index lies past the
            // returned counts.
            return this.affectedRows[index];
        }

        public Exception GetBatchError(int index) {
            // Per-entry errors are not tracked, so this always returns null.
            return null;
        }

        public int GetBatchCount() {
            return this.batchCount;
        }

        public void SetContextVariable(string name, string value) {
        }
    }
}
