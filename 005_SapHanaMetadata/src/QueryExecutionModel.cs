/*
 * Runs SQL statements for one link in a chain of IDataAccess objects, in front of a required next
 * link, and forwards metadata, transaction and connection calls to that link through overridable
 * Core methods. ExecuteQuery picks the route for each statement. Passthrough connections and most
 * non-SELECT statements go straight to next. An UPDATE with a FROM clause or a scalar sub-select
 * is rewritten into a SELECT plus one UPDATE per row. A SELECT is scored by an evaluator and then
 * either handed to next whole or split by a QueryDecomposer; a RetryException allows one retry
 * with an inverted join. All tracing state is static and shared by every instance, guarded by a
 * lock on ContextStack, and prints to the console only while TracingEnabled is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    /**
     * ExecutionModel allows the developer to customize the execution of a query.  In addition to being used to execute a query against 
     * a backend, Execution Model can be chained through inheritance.  Thus, subclasses of Execution Model can be used to intercept
     * calls to the underlying classes and extend functionality of various methods.
     * */
    internal class QueryExecutionModel : DataAccessBase, IDataAccess
    {
                public static bool ExtraFlag = false;
                /// <summary>
                /// Master switch for every trace method below; it is static, so one setting covers
                /// all instances and threads.
                /// </summary>
                public static bool TracingEnabled = false;
                /// <summary>
                /// TraceExit dumps schema and rows only for the context whose number equals this
                /// value. Context numbers start at 1 because the counter is incremented before use,
                /// so with the default 0 nothing is dumped.
                /// </summary>
                public static int RootContextId = 0;
                /// <summary>
                /// Holds one object[] { description, contextNumber } per open trace context, pushed
                /// by TraceEnter and removed by TraceExit. It is also the lock object for all trace
                /// output.
                /// </summary>
                public static ItemList3<object[]> ContextStack = new ItemList3<object[]>();
                /// <summary>
                /// Cached once in the constructor; ShouldDelegate reads it to decide whether
                /// CreateOperation can forward to next.
                /// </summary>
                private bool nextIsDataAccessBase = false;
                /// <summary>
                /// Given to every QueryDecomposer this instance creates, handed the engine cache
                /// size in SetupPageSize, and consulted by CancelQuery.
                /// </summary>
                private ExecutionPolicy policy;
                /// <summary>
                /// The following link in the chain; nearly every member forwards to it or asks it
                /// to run a statement.
                /// </summary>
                private IDataAccess next;
                /// <summary>
                /// The IDataConnection from the constructor, cast to ConnectionWrapper; a non-null
                /// connection of another type makes the constructor throw InvalidCastException.
                /// </summary>
                private ConnectionWrapper connection;
                public static bool StatisticsEnabled = false;
                public static bool DebugMode = false;
        /// <summary>
        /// Shared across instances; each new instance takes the current value and then increments
        /// it.
        /// </summary>
        private static int instanceCounter;
        /// <summary>
        /// Shared with every UnionOperation and TableOperation built by CreateLocalOperation, so
        /// CancelQuery and ExecuteEvaluated act on the operations of this instance.
        /// </summary>
        private CancellationTracker cancelTracker = new CancellationTracker();
        /// <summary>
        /// Post-increment, so the first instance gets 0, the second 1, and so on; it only appears
        /// in trace prefixes.
        /// </summary>
        private int instanceId = instanceCounter++;
        /// <summary>
        /// Numbers trace contexts across all instances and is never reset.
        /// </summary>
        private static int contextCounter = 0;
        /// <summary>
        /// Remembers the last context number TraceExit removed, so a repeated exit for the same
        /// context number does not remove a second entry.
        /// </summary>
        private static int lastExitedContext = 0;

        /// <summary>
        /// Uses ExecutionPolicy.n when the caller gives no policy.
        /// </summary>
        public QueryExecutionModel(IDataConnection conn, IDataAccess next) : this(conn, next, ExecutionPolicy.n)
        {
        }

        /// <summary>
        /// The order of the steps matters: functions are registered before the policy is stored,
        /// and SetupPageSize must run last because it calls into policy.
        /// </summary>
        public QueryExecutionModel(IDataConnection conn, IDataAccess next, ExecutionPolicy reevaluationMode)
        {
                connection = (ConnectionWrapper) conn;
                this.next = next;
                // These checks guard the chain: a null next or a self-reference would make
                // forwarding calls fail or recurse without end.
                Contract.A(this.next != null, "You should pass data source instance to ExecModel c-tor");
                Contract.A(!(this.next == this), "When class is inherited, you cannot use 'this' instance as argument value in c-tor. You should override ExecModel methods instead.");
                // Fixed for the lifetime of the instance, so replacing next later would not update
                // the delegation decision.
                this.nextIsDataAccessBase = this.next is DataAccessBase;
                // Needs only the connection, which is why it can run before policy is assigned.
                AddBuiltinMethods();
                this.policy = reevaluationMode;

            // policy is set on the line above; calling this before that assignment would
            // dereference a null policy.
            SetupPageSize();
        }

        /** The sql evaluation engine depends on the pageSize for determining its own cache sizes. We get it from the connection object here. */
        private void SetupPageSize()
        {
            // The setting is read with jw under DbOptions.PageSizeValueSource, passing "Other" as
            // the second argument, and then chooses one of the three branches below.
            string pageSizeValueSource           = "Other";   // The behavior of page size setting can be any from the following three options.
                         pageSizeValueSource     = connection.jw (DbOptions.PageSizeValueSource, pageSizeValueSource);

            int pageSize                         = -1;
            int sqlEngineCacheSize;
            bool sqlEngineCacheSizeRequired      = true;

            // "Fixed": the page size comes from jI for DbOptions.FixedPageSize, with -1 passed as
            // the second argument. The cache is five pages, so 200 gives 1000, while -1 gives -5
            // and the check after the branches throws.
            if (StringHelper.J (pageSizeValueSource, "Fixed"))
                {
                    // If jI returns the -1 it was given, the check after the branches rejects the
                    // value.
                    pageSize                     = connection.jI (DbOptions.FixedPageSize, pageSize);
                    sqlEngineCacheSize           = 5 * pageSize;
                }
            else if (StringHelper.J (pageSizeValueSource, "ConnectionString"))
                {
                    // Reset to -1 so that a missing or unparsable property gives a cache size of
                    // -5, which the check after the branches rejects.
                    pageSize                     = -1;
                    String s = connection.GetConnectionProperty ("PageSize");
                    if (s != null)
                        {
                        try
                            {
                                // Any parse failure, such as "abc" or a value past Int32 range, is
                                // caught below and only logged at level 2 when a logger exists.
                                pageSize         = Int32.Parse (s);
                            }
                        catch (Exception e)
                            {
                                ILogger l        = connection.GetLogger ();
                                if (l != null) ExecLogger.H (2, "Wrong connection property 'PageSize' value: " + s + "[" + e.Message + "]", l);
                            }
                        }
                    else
                        {
                        ILogger l = connection.GetLogger ();
                        if (l != null) ExecLogger.H (2, "Connection property 'PageSize' is not initialized", l);
                        }
                    sqlEngineCacheSize           = 5 * pageSize;
                }
            else
                {
                    // Any other source: the cache size is read directly from "SQLEngineCacheSize"
                    // with no factor of five, and a bad or missing value is allowed here.
                    sqlEngineCacheSize           = -1;
                    sqlEngineCacheSizeRequired   = false;
                    String s = connection.GetConnectionProperty ("SQLEngineCacheSize");
                    if (s != null)
                        {
                        try
                            {
                                // If parsing fails, the value stays -1 and is passed to the policy
                                // as -1, because this branch does not require a size.
                                sqlEngineCacheSize = Int32.Parse (s);
                            }
                        catch (Exception e)
                            {
                                ILogger l        = connection.GetLogger ();
                                if (l != null) ExecLogger.H (2, "Wrong connection property 'SQLEngineCacheSize' (default value will be used): " + s + "[" + e.Message + "]", l);
                            }
                        }
                }
            // Only the two page-size branches can throw here; the third branch turned the
            // requirement off.
            if (sqlEngineCacheSize <= 0 & sqlEngineCacheSizeRequired)
                {
                throw new Exception ("Page size is either wrong or not assigned.");
                }
            // Hands the final size, possibly -1 from the third branch, to the policy, which
            // carries it into every QueryDecomposer built later.
            this.policy.B (sqlEngineCacheSize);
        }

        public ConnectionWrapper GetConnection()
        {
            return connection;
        }
        
        /// <summary>
        /// Scores how much of a query the backend can run. The evaluator is next itself when next
        /// implements IQueryEvaluation, and otherwise the one Tl returns on the connection.
        /// </summary>
        public IQueryEvaluationResult EvaluateQuery (EvdeFen.Sql.SQLQuery sqlQuery)
        {
                IQueryEvaluation queryEvaluator;
                if (next is IQueryEvaluation)
                {
                    queryEvaluator = (IQueryEvaluation)next;
                }
                else
                {
                    queryEvaluator = GetConnection().Tl();
                }

                // The elapsed time printed below is the difference between two aSa readings; the
                // label calls it msec.
                long t = BufferUtils.aSa();
                        // The returned ResultInfo (Complete, Partial or other) decides in
                        // ExecuteEvaluated whether the query bypasses decomposition.
                        IQueryEvaluationResult result = queryEvaluator.CanExecute(sqlQuery);
                        if (QueryExecutionModel.TracingEnabled)
                {
                    ResultInfo info = result.GetResultInfo();
                    Console.Out.WriteLine("Evaluation result -> " + info + String.Format(" (evaluated in {0} msec)", BufferUtils.aSa() - t));
                }
            return result;
        }

        public ExecutionPolicy GetPageSettings()
        {
            return this.policy;
        }

        /// <summary>
        /// Returns whatever TM returns on the connection. The UPDATE rewrites, sub-select
        /// resolution and the non-direct branch of ExecuteWithEvaluation all run through this
        /// object rather than through next.
        /// </summary>
        public IDataAccess GetUnderlyingAccess()
        {
            return this.GetConnection().TM();
        }

        /// <summary>
        /// Forwards to next only when next is a DataAccessBase and the statement is not a UNION;
        /// otherwise the operation is built here. Overriding this lets a subclass intercept
        /// operation creation.
        /// </summary>
        public virtual QueryOperation CreateOperation(SqlStatement stmt, IExecutionContext ctx, SqlTable table, JoinType joinKind)
        {
            if (this.ShouldDelegate (stmt))
            {
                // This cast is valid because ShouldDelegate returns true only when
                // nextIsDataAccessBase is set.
                return ((DataAccessBase)this.next).CreateOperation(stmt, ctx, table, joinKind);
            }

            return this.CreateLocalOperation (stmt, ctx, table, joinKind);
        }

        /// <summary>
        /// Turns a parsed or rewritten statement into a DataStatement bound to the caller's
        /// parameters; the UPDATE rewrite uses it for its SELECT and for each per-row UPDATE.
        /// </summary>
        public PreparedStatement CreateStatementWrapper(IDataStatement st, SqlParser q, QueryParameterCollection qpc, ConditionVisitor extraTrace)
        {
            return new DataStatement(st, new SQLQuery(q, 1), qpc, extraTrace);
        }

        /// <summary>
        /// Writes the query text at log level 3, under a category built from the "_userconnection"
        /// connection property. Nothing is logged when the connection has no logger.
        /// </summary>
        public void LogQuery(IDataStatement usrSt)
        {
            ConnectionWrapper          queryExecutor      = this.GetConnection();
            EvdeFen.Sql.ILogger          l                  = queryExecutor.GetLogger();
            if (l != null)
                {
                    String originalQuery = usrSt.GetQuery().GetQuery().GetOriginal();
                    // If the original text is null, the parsed statement's ToString is logged
                    // instead, so rewritten statements still show up.
                    if (originalQuery == null) {
                        originalQuery = usrSt.GetQuery().GetQuery().GetStatement().ToString();
                    }
                    String uc                       = queryExecutor.GetConnectionProperty ("_userconnection");
                    String message                  = MessageFormatter2.H ("Executing query: [{0}]", new object[] { originalQuery });
                    l.Log (3, LogCategory.D.L(uc), message, Array.Empty<object>());
                }
        }

        private QueryOperation CreateLocalOperation(SqlStatement stmt, IExecutionContext ctx, SqlTable table, JoinType joinKind)
        {
            // DISTINCT is passed on only for a statement with no join (JoinType.NONE) that is
            // itself a query marked distinct; joined operations always get false.
            bool distinct = joinKind == JoinType.NONE && stmt is SqlQueryStatement && ((SqlQueryStatement)stmt).IsDistinct();
            if (stmt is SqlSelectUnionStatement)
            {
                SqlSelectUnionStatement union = (SqlSelectUnionStatement)stmt;
                // UNION statements never reach this line through delegation, because
                // ShouldDelegate excludes them, so they are always built locally.
                return new UnionOperation(this.next, this, union, joinKind, cancelTracker, distinct, ctx);
            }
            return new TableOperation(this.next, this, table, joinKind, cancelTracker, distinct, ctx);
        }

        /// <summary>
        /// Opens a numbered trace context and prints its entry line. The print and the push happen
        /// under one lock, so the numbering in the output matches the order of entries on the
        /// stack.
        /// </summary>
        public static void TraceEnter(string description)
        {
            if (!TracingEnabled)
                return;
            lock (ContextStack)
            {
                contextCounter++;
                Console.Out.WriteLine(String.Format("<< Enter (IN) #{0} [{1}] >>", contextCounter, description));
                ContextStack.Add(new object[] { description, contextCounter });
            }
        }

        /// <summary>
        /// Builds the heading for a traced statement. When Sl() is 0 it uses the given description,
        /// or "[First entry]" when that is null. Otherwise it names the context at Sl() - 1, for
        /// example "Execmodel(0 instance)  loop in [Context #4] -&gt; " for the first instance
        /// inside context 4.
        /// </summary>
        private string GetTracePrefix(string taskDescription)
        {
            if (!TracingEnabled)
                return "";
            lock (ContextStack)
            {
                string location = ContextStack.Sl() == 0
                    ? (taskDescription == null ? "[First entry]" : taskDescription)
                    : " loop in [Context #" + ((int)ContextStack.Mr(ContextStack.Sl() - 1)[1]).ToString() + "]";
                return "Execmodel(" + this.instanceId + " instance) " + location + " -> \n\t";
            }
        }

        /// <summary>
        /// Prefixes the message with "[Current context #n] " using the context at Sl() - 1, or with
        /// nothing when Sl() is 0.
        /// </summary>
        public static void TraceMessage(string message)
        {
            if (!TracingEnabled)
                return;
            lock (ContextStack)
            {
                string context = ContextStack.Sl() == 0 ? "" : "[Current context #" + ((int)ContextStack.Mr(ContextStack.Sl() - 1)[1]).ToString() + "] ";
                Console.Out.WriteLine(context + message);
            }
        }

        /// <summary>
        /// Prints the parameters on one line and skips null entries. With the prefix "Pushed
        /// parameters: " and one parameter a = 1, the line reads "Pushed parameters:  a = 1 ,". A
        /// null or zero-size collection prints nothing.
        /// </summary>
        public static void TraceParameters(QueryParameterCollection parameters, string prefix)
        {
            if (!TracingEnabled || parameters == null || parameters.Size() == 0)
                return;
            lock (ContextStack)
            {
                string text = prefix;
                foreach (QueryParameter parameter in parameters)
                {
                    if (parameter != null)
                    {
                        text = String.Format("{0} {1} = {2} ,", text, parameter.GetName(), parameter.GetValueAsString());
                    }
                }
                Console.Out.WriteLine(text + "\n");
            }
        }

        /// <summary>
        /// Closes the context at Sl() - 1 and prints its exit line. If an error is given, the line
        /// includes the exception and no data is dumped. For the context numbered RootContextId,
        /// the schema and rows are dumped after the lock is released.
        /// </summary>
        public static void TraceExit(Exception error, IResultSet result)
        {
            if (!TracingEnabled)
                return;
            lock (ContextStack)
            {
                if (ContextStack.Sl() == 0)
                    return;
                object[] context = ContextStack.Mr(ContextStack.Sl() - 1);
                // A second call that finds the same context number on top returns without removing
                // or printing anything.
                if (lastExitedContext == (int)context[1])
                    return;
                lastExitedContext = (int)context[1];
                ContextStack.RemoveAt(ContextStack.Sl() - 1);
                if (error != null)
                {
                    Console.Out.WriteLine(String.Format("<< Exception while Exit (OUT) and getting result of context #{0} [{1}] ({2})>> \n\t", context[1], context[0], error));
                    return;
                }
                Console.Out.WriteLine(String.Format("<< Exit (OUT) and getting result of context#{0} [{1}] >> \n\t", context[1], context[0]));
                if (context == null || (int)context[1] != RootContextId)
                    return;
            }
            // The dump walks the result set with Next until it returns false.
            TraceSchema(result.GetMetadata());
            TraceData(result);
        }

        /// <summary>
        /// Prints one header line. "#00000 " ({0:d5} of 0) is followed by "|
        /// table(tableAlias).column(columnAlias) " for each column.
        /// </summary>
        public static void TraceSchema(ColumnInfo[] columns)
        {
            Console.Out.WriteLine("@@@@@@ Intermediate schema");
            string line = String.Format("#{0:d5} ", 0);
            for (int i = 0; i < columns.Length; i++)
            {
                line = String.Format("{0}| {1}.{2} ", line,
                    columns[i].GetTableName() + "(" + columns[i].GetTableAlias() + ")",
                    columns[i].GetColumnName() + "(" + columns[i].GetColumnAlias() + ")");
            }
            Console.Out.WriteLine(line);
            Console.Out.WriteLine("\n\t");
        }

        /// <summary>
        /// Prints each row as "#00001|v1|v2…" with 1-based, five-digit numbers, and writes null
        /// values as "&lt;NULL&gt;".
        /// </summary>
        public static void TraceData(IResultSet rs)
        {
            ColumnInfo[] columns = rs.GetMetadata();
            Console.Out.WriteLine("@@@@@@ Intermediate data");
            try
            {
                int row = 0;
                while (rs.Next())
                {
                    string line = String.Format("#{0:d5} ", ++row);
                    for (int i = 0; i < columns.Length; i++)
                    {
                        object value = rs.GetValue(i);
                        line = String.Format("{0}|{1}", line, value ?? "<NULL>");
                    }
                    Console.Out.WriteLine(line);
                }
            }
            catch (Exception e)
            {
                // The original exception is replaced by one that keeps only its message; the
                // finally block still prints the closing marker.
                throw new Exception("[Tracing info] Getting result set while tracing has been interrupted by exception: " + e.Message);
            }
            finally
            {
                // Runs whether the loop finishes or throws, so every dump has a closing marker.
                Console.Out.WriteLine("@@@@@@ \n\t");
            }
        }

        /// <summary>
        /// Runs a decomposed plan through a ResultSetExecutor and returns that executor as the
        /// result set. The trace context opens before the execution and always closes in the
        /// finally block.
        /// </summary>
        private IResultSet ExecuteDecomposed(PreparedStatement statement, int limit, QueryDecomposer decomposer, string description)
        {
            ResultSetExecutor executor = new ResultSetExecutor(this);
            Exception error = null;
            try
            {
                // Each level of the query chain is null-checked, so a statement without a parsed
                // SELECT is simply treated as not distinct.
                bool distinct = statement.GetQuery() != null
                    && statement.GetQuery().GetQuery() != null
                    && statement.GetQuery().GetQuery().GetSelect() != null
                    && statement.GetQuery().GetQuery().GetSelect().IsDistinct();
                TraceEnter(distinct ? " ++ distinct projection ++ " + description : description);
                executor.K(statement, limit, decomposer);
            }
            catch (Exception e)
            {
                // Keeping the exception lets the finally block report it to TraceExit, and the
                // bare throw rethrows it with its stack trace intact.
                error = e;
                throw;
            }
            finally
            {
                TraceExit(error, executor);
            }
            return executor;
        }

        /// <summary>
        /// Runs one UPDATE through the object GetUnderlyingAccess returns, not through next, and
        /// brackets it with logging and a trace context.
        /// </summary>
        private IResultSet ExecuteUpdate(IDataStatement statement, QueryParameterCollection qpc, int limit)
        {
            IResultSet result = null;
            Exception error = null;
            try
            {
                this.LogQuery(statement);
                TraceEnter("UPDATE pushed to the top data access ->\t" + statement.GetQuery().GetQuery().GetUpdate() + "\n");
                result = this.GetUnderlyingAccess().ExecuteQuery(statement, qpc, limit);
            }
            catch (Exception e)
            {
                // Kept for TraceExit in the finally block, then rethrown unchanged.
                error = e;
                throw;
            }
            finally
            {
                TraceExit(error, result);
            }
            return result;
        }

        /// <summary>
        /// Runs an UPDATE whose SET values are columns, constants or scalar SELECTs, with or
        /// without a FROM clause. Sub-selects are first reduced to constants. Without FROM, a
        /// single rewritten UPDATE runs. With FROM, a SELECT gathers the new values next to every
        /// target-table column, and one UPDATE per returned row is built, matching the row on all
        /// those columns. The rows affected are summed.
        /// </summary>
        private IResultSet JoinedUpdateWithFromTable(IDataStatement statement, SqlUpdateStatement updateStatement, QueryParameterCollection qpc, int limit)
        {
            SqlTable targetTable = updateStatement.GetTable();
            SqlCollection<SqlTable> fromTables = updateStatement.GetFromClause();
            SqlCollection<SqlColumn> setColumns = updateStatement.GetColumns();
            SqlCollection<SqlColumn> valueColumns = new SqlCollection<SqlColumn>();
            // Indexed in step with setColumns, so slot i holds the sub-select for SET column i, or
            // null when that column's value is not a sub-select.
            SqlSelectStatement[] subSelects = new SqlSelectStatement[setColumns.Size()];

            for (int i = 0; i < setColumns.Size(); i++)
            {
                SqlColumn setColumn = setColumns.Get(i);
                SqlExpression valueExpr = setColumn.GetValueExpr();
                // A column reference is used as the value as it stands.
                if (valueExpr is SqlColumn)
                {
                    subSelects[i] = null;
                    valueColumns.Add((SqlColumn)setColumn.GetValueExpr());
                }
                else if (valueExpr is SqlValueExpression)
                {
                    // A literal is wrapped as a constant column; its subSelects slot stays at the
                    // array default, null.
                    valueColumns.Add(new SqlConstantColumn((SqlValueExpression)valueExpr));
                }
                else
                {
                    if (valueExpr is SqlSubQueryExpression)
                    {
                        SqlQueryStatement subQuery = ((SqlSubQueryExpression)valueExpr).GetQuery();
                        if (subQuery is SqlSelectStatement && !(subQuery is SqlSelectIntoStatement))
                        {
                            subSelects[i] = (SqlSelectStatement)subQuery;
                            // A null placeholder keeps valueColumns aligned by index until
                            // ResolveSubSelectValues fills the slot with a constant.
                            valueColumns.Add(null);
                            continue;
                        }
                    }
                    // Any other expression, including a sub-query that is not a plain SELECT (for
                    // example SELECT INTO), is rejected.
                    throw new Exception("Expression cannot be assigned in UPDATE statement");
                }
            }

            this.GetUnderlyingAccess();
            // Every sub-select must produce exactly one row and one column here, or the whole
            // UPDATE throws before any row is changed.
            valueColumns = ResolveSubSelectValues(valueColumns, subSelects, qpc);

            if (fromTables == null || fromTables.Size() == 0)
            {
                // The statement is cloned, so the caller's parsed UPDATE is not altered by
                // replacing its SET expressions.
                updateStatement = (SqlUpdateStatement)updateStatement.Clone();
                SqlCollection<SqlColumn> clonedColumns = updateStatement.GetColumns();
                for (int i = 0; i < setColumns.Size(); i++)
                {
                    SqlColumn setColumn = setColumns.Get(i);
                    if (!ReferenceEquals(setColumns.Get(i), valueColumns.Get(i)))
                    {
                        // Builds the SET column again with the same table, name and alias, but
                        // with the value column's expression as the new value, for example the
                        // resolved sub-select constant.
                        clonedColumns.Set(i, new SqlGeneralColumn(setColumn.GetTable(), setColumn.GetColumnName(), setColumn.GetAlias(), valueColumns.Get(i).GetExpr()));
                    }
                }
                updateStatement.SetColumns(clonedColumns);
                return ExecuteUpdate(CreateStatement(new SQLQuery(new SqlParser(updateStatement), 1)), qpc, limit);
            }

            // The wildcard goes after the value columns, so result columns 0 to
            // setColumns.Size()-1 are new values and the rest are target-table columns used to
            // find the row.
            valueColumns.Add(new SqlWildcardColumn(targetTable));
            SqlSelectStatement select = new SqlSelectStatement(updateStatement.GetDialectProcessor());
            select.SetColumns(valueColumns);
            select.SetCriteria(updateStatement.GetCriteria());
            select.SetTables(fromTables);
            select.SetParameterList(updateStatement.GetParameterList());
            SqlParser selectParser = new SqlParser(select);
            // The built SELECT is normalized against this connection before it is wrapped and run.
            SqlParser.Normalize(selectParser, (IDataConnection)connection, connection.Tw());
            PreparedStatement selectStatement = this.CreateStatementWrapper(statement, selectParser, qpc, null);
            // A limit of 0 is passed, and all matching rows are read, no matter what limit the
            // caller gave.
            IResultSet rows = this.GetUnderlyingAccess().ExecuteQuery(selectStatement, qpc, 0);

            TextBuilder updateText = new TextBuilder("UPDATE ");
            SqlBuilder builder = SqlBuilder.CreateBuilder();
            updateText.acM(builder.BuildTable(targetTable)).acM(" SET ");
            QueryParameterCollection rowParameters = new QueryParameterCollection();
            ColumnInfo[] rowColumns = rows.GetMetadata();
            for (int i = 0; i < rowColumns.Length; i++)
            {
                // Parameters are named by 1-based position ("1", "2", …) and typed from the result
                // metadata; every result column gets one.
                string parameterName = (i + 1).ToString();
                QueryParameter parameter = new QueryParameter(parameterName, rowColumns[i].GetDataType(), null);
                rowParameters.Add(parameter);
                // Only the leading value columns go into SET. With two SET columns a and b on
                // table T, the text becomes "UPDATE T SET [a]=@1, [b]=@2".
                if (i < setColumns.Size())
                {
                    if (i > 0)
                    {
                        updateText.acM(", ");
                    }
                    updateText.acM("[").acM(setColumns.Get(i).GetColumnName()).acM("]");
                    updateText.acM("=@").acM(parameterName);
                }
            }

            int rowsAffected = 0;
            while (rows.Next())
            {
                // A fresh copy of the SET text is made for each row, because its WHERE clause
                // depends on which of that row's values are null.
                TextBuilder rowText = new TextBuilder().acM(updateText).acM(" WHERE ");
                for (int i = 0; i < rowColumns.Length; i++)
                {
                    QueryParameter parameter = rowParameters.Get(i);
                    object value = rows.GetValue(i);
                    parameter.SetValue(value);
                    // Columns after the SET values form the WHERE clause joined by AND. A row (5,
                    // 'x', 7, null) over id and name gives "WHERE [id]=@3 AND [name] IS NULL".
                    if (i >= setColumns.Size())
                    {
                        if (i > setColumns.Size())
                        {
                            rowText.acM(" AND ");
                        }
                        rowText.acM("[").acM(rowColumns[i].GetColumnName()).acM("]");
                        if (value == null)
                        {
                            // A null value is matched with IS NULL, because "=" with a null
                            // parameter would match no rows.
                            rowText.acM(" IS NULL");
                        }
                        else
                        {
                            rowText.acM("=@").acM(parameter.GetName());
                        }
                    }
                }
                // The row's UPDATE text is parsed again and wrapped with the original statement,
                // then run with the per-row parameters rather than the caller's.
                PreparedStatement rowStatement = this.CreateStatementWrapper(statement, SqlParser.Parse(rowText.ToString()), qpc, null);
                IResultSet rowResult = ExecuteUpdate(rowStatement, rowParameters, limit);
                // The per-row counts are added up and returned as one UpdateResultSet.
                rowsAffected += rowResult.GetRowsAffected();
            }
            return new UpdateResultSet(rowsAffected);
        }

        /// <summary>
        /// Replaces each sub-select placeholder with a constant column holding the single value it
        /// returns. It changes and returns the same collection it was given.
        /// </summary>
        private SqlCollection<SqlColumn> ResolveSubSelectValues(SqlCollection<SqlColumn> valueColumns, SqlSelectStatement[] subSelects, QueryParameterCollection qpc)
        {
            for (int i = 0; i < subSelects.Length; i++)
            {
                SqlSelectStatement subSelect = subSelects[i];
                if (subSelect == null)
                    continue;
                if (subSelect.GetColumns().Size() != 1)
                {
                    // A sub-select with more than one column is refused before it runs.
                    throw new Exception("Multiple values cannot be assigned in the SET clause");
                }
                // Runs through the object GetUnderlyingAccess returns, with the caller's
                // parameters and a limit of 0.
                IResultSet rs = this.GetUnderlyingAccess().ExecuteQuery(CreateStatement(new SQLQuery(new SqlParser(subSelect), 1)), qpc, 0);
                // The cursor is set with Absolute(-1) before the first Next.
                rs.Absolute(-1);
                // No row raises an exception, and so does a second row, so exactly one row is
                // required.
                if (!rs.Next())
                {
                    throw new Exception("Result of the SELECT query in the SET clause is empty.");
                }
                // The constant takes its data type from the first result column's metadata.
                SqlColumn constant = new SqlConstantColumn(new SqlValueExpression(new SqlValue(rs.GetMetadata()[0].GetDataType(), rs.GetValue(0), null)));
                if (rs.Next())
                {
                    throw new Exception("Result of the SELECT query is not scalar value in the SET clause.");
                }
                valueColumns.Set(i, constant);
            }
            return valueColumns;
        }

        /// <summary>
        /// With direct set, the statement is decomposed and run here, re-evaluating it first unless
        /// a DistinctSelect opts out. Without direct, only SELECT statements are accepted, and they
        /// are sent whole to the object GetUnderlyingAccess returns, using the statement's own
        /// parameters.
        /// </summary>
        public IResultSet ExecuteWithEvaluation(PreparedStatement statement, int limit, bool direct)
        {
            if (direct)
            {
                SQLQuery query = statement.GetQuery();
                QueryDecomposer decomposer = new QueryDecomposer(query.GetQuery().GetStatement(), this.GetConnection(), policy);
                bool reevaluate = true;
                if (query.GetQuery().GetSelect() is DistinctSelect)
                {
                    // A DistinctSelect decides through v whether to evaluate again; when it
                    // returns false the decomposer runs without a fresh evaluation.
                    reevaluate = ((DistinctSelect)query.GetQuery().GetSelect()).v();
                }
                if (reevaluate)
                {
                    IQueryEvaluationResult evaluation = EvaluateQuery(query);
                    decomposer.G(evaluation, true);
                    TracePushLevel(evaluation, decomposer.u());
                }
                return ExecuteDecomposed(statement, limit, decomposer,
                    TracingEnabled ? this.GetTracePrefix(null) + "Direct recursion" + (reevaluate ? "" : " (re-evaluation bypassed)") : null);
            }
            if (!SelectChecker.IsSelectQuery(statement.GetQuery()))
            {
                throw new Exception("Provider doesn't support query: " + SqlBuilder.CreateBuilder().Build(statement.GetQuery().GetQuery().GetStatement()));
            }
            if (TracingEnabled)
            {
                TraceMessage("*** Executing via IDataAccess chain top entry *** -> \n\t" + statement.GetQuery().GetQuery().GetStatement().ToString());
            }
            this.LogQuery(statement);
            IDataAccess topAccess = this.GetUnderlyingAccess();
            TraceParameters(statement.GetQueryParameters(), "Pushed parameters: ");
            return topAccess.ExecuteQuery(statement, statement.GetQueryParameters(), limit);
        }

        /// <summary>
        /// The core SELECT path. It scores the query and then either sends it whole to next with
        /// the row limit applied, or decomposes it. An unparsed statement throws its stored parse
        /// exception, or "Wrong query object" when there is none.
        /// </summary>
        private IResultSet ExecuteEvaluated(IDataStatement statement, QueryParameterCollection qpc, int limit)
        {
            SQLQuery query = statement.GetQuery();
            SqlQueryStatement select = query.GetQuery().GetSelect();
            if (select == null)
            {
                Exception parseError = query.GetQuery().failedParseException;
                if (parseError == null)
                {
                    parseError = new Exception("Wrong query object");
                }
                throw parseError;
            }
            // v is called on the shared tracker before any work starts on this query.
            this.GetCancelTracker().v();
            QueryDecomposer decomposer = new QueryDecomposer(select, this.GetConnection(), policy);
            // Statements whose Md returns true skip evaluation and go straight to decomposed
            // execution with the decomposer as built.
            bool prepared = statement is PreparedStatement && ((PreparedStatement)statement).Md();
            PreparedStatement wrapped = null;
            if (!prepared && this.next != null)
            {
                IQueryEvaluationResult evaluation = EvaluateQuery(query);
                ResultInfo info = evaluation.GetResultInfo();
                switch (info)
                {
                    // Complete means next can run the whole query, so it bypasses decomposition,
                    // and only the SELECT's row limit is applied afterwards.
                    case ResultInfo.Complete:
                    {
                        IResultSet result = null;
                        Exception error = null;
                        try
                        {
                            TraceEnter("Execmodel bypassed ->\n\t" + select);
                            result = this.next.ExecuteQuery(statement, qpc, limit);
                            result = ApplyLimit(statement, result);
                        }
                        catch (Exception e)
                        {
                            error = e;
                            throw;
                        }
                        finally
                        {
                            TraceExit(error, result);
                        }
                        return result;
                    }
                    case ResultInfo.Partial:
                        // Partial support passes false to G, and any other result passes true; the
                        // result is used afterwards through N and ExecuteDecomposed.
                        decomposer.G(evaluation, false);
                        break;
                    default:
                        decomposer.G(evaluation, true);
                        break;
                }
                TracePushLevel(evaluation, decomposer.u());
                wrapped = statement is PreparedStatement ? (PreparedStatement)statement : this.CreateStatementWrapper(statement, statement.GetQuery().GetQuery(), qpc, null);
                // N may return a finished result set; a null result falls through to the general
                // decomposed execution below.
                IResultSet decomposed = decomposer.N(wrapped, limit, this, connection);
                if (decomposed != null)
                {
                    return decomposed;
                }
            }
            else
            {
                wrapped = statement is PreparedStatement ? (PreparedStatement)statement : this.CreateStatementWrapper(statement, statement.GetQuery().GetQuery(), qpc, null);
            }
            return ExecuteDecomposed(wrapped, limit, decomposer, TracingEnabled ? "Decompose and execute evaluated query ->\n\t" + select : null);
        }

        /// <summary>
        /// Main entry point. It first chooses passthrough, delegation or the UPDATE rewrite, and
        /// otherwise runs the SELECT through ExecuteEvaluated, allowing one retry when that throws
        /// a RetryException.
        /// </summary>
        public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection qpc, int limit)
        {
                SQLQuery q = statement.GetQuery();

            bool isPassthroughCommand;

            // A DataConnection answers the passthrough question through ik; any other connection
            // uses the "QueryPassthrough" property, read through St with false as the second
            // argument.
            if (this.connection is DataConnection)
            {
                isPassthroughCommand = ((DataConnection)this.connection).ik();
            }
            else
            {
                isPassthroughCommand = StringUtil.St(this.connection.GetConnectionProperty("QueryPassthrough"), false);
            }

            if (isPassthroughCommand)
            {
                return this.next.ExecuteQuery(statement, qpc, limit);
            }
            else if (!SelectChecker.IsSelectQuery(q) || this.ShouldDelegate(q.GetQuery().GetStatement()))
                {
                if (next == null) {
                    throw new Exception ("Provider doesn't support query: " + q.GetQuery().GetOriginal());
                }

                SqlStatement stmt = q.GetQuery().GetStatement();
                if (stmt is SqlUpdateStatement) {
                    SqlUpdateStatement updateStatement = (SqlUpdateStatement) stmt;
                    // The null-conditional makes a null FROM clause compare as false, so only a
                    // non-empty FROM or a scalar sub-select in SET triggers the rewrite.
                    if (updateStatement.GetFromClause()?.Size() > 0 || UpdateHasSubSelects (updateStatement))
                        {
                            IResultSet result = null;
                            Exception ex = null;
                            try {
                                QueryExecutionModel.TraceEnter ("Joined UPDATE or UPDATE with SELECT queries in the SET is being executed ->\n\t" + updateStatement +"\n");
                                result = JoinedUpdateWithFromTable (statement, updateStatement, qpc, limit);
                            } catch (Exception e) {
                                ex = e;
                                throw;
                            } finally {
                                QueryExecutionModel.TraceExit (ex, result);
                            }
                            return result;
                        }
                }
                    // All other non-SELECT statements, and SELECTs that ShouldDelegate hands on,
                    // go to next unchanged.
                    return this.next.ExecuteQuery(statement, qpc, limit);
                }

            RetryException invertToBeExecuted = null;

            // The while condition allows exactly one retry: the first check sees 1 (true), the
            // second sees 0 (false). A second RetryException therefore ends the loop at the throw
            // below.
            int loopGuard = 1;

            do
            {
                try
                {
                    String taskDescription = null;

                    // On the retry pass, the stored exception is cleared first and its kind chosen
                    // through O decides how the parsed query is changed.
                    if (invertToBeExecuted != null) {
                        RetryException inverter = invertToBeExecuted;
                        invertToBeExecuted = null;

                            SqlParser         query = statement.GetQuery().GetQuery();
                            SqlModifier       m;
                            RetryException.RetryKind    opCode = inverter.O();
                            switch (opCode)
                            {
                                case RetryException.RetryKind.hs:
                                    // Kind hs builds a JoinInversionModifier from the statement
                                    // and the exception; Modify then changes the parsed query in
                                    // place.
                                    m                = new JoinInversionModifier (query.GetStatement(), inverter);
                                    taskDescription  = "[Re-execution with inverted join]";
                                    break;
                                default:
                                    m = null;
                                    break;
                        }
                        // Any other kind, or a modifier that reports no change, stops the retry
                        // with an exception instead of running the same query again.
                        if (m == null || !m.Modify (query))
                        {
                            throw new Exception ("Internal query modification error.");
                        }
                    }

                    if (QueryExecutionModel.TracingEnabled)
                    {
                        String s = this.GetTracePrefix(taskDescription) + q.GetQuery().GetStatement().ToString();
                        Console.Out.WriteLine(s);
                    }

                    return this.ExecuteEvaluated(statement, qpc, limit);
                }
                catch (RetryException e)
                {
                    // Only RetryException leads to another pass; the loop condition then decides
                    // whether one more is allowed.
                    invertToBeExecuted = e;
                }
                catch (Exception)
                {
                    // Other exceptions clear the retry state and propagate unchanged.
                    invertToBeExecuted = null;
                    throw;
                }
            }
            while (invertToBeExecuted != null && loopGuard-- > 0);
            throw new Exception("Internal query modification error.");
        }

        /// <summary>
        /// Applies the SELECT's own row limit to a result from next. A missing SELECT or a negative
        /// limit returns the result unchanged; a limit of 0 or more is wrapped.
        /// </summary>
        private IResultSet ApplyLimit(IDataStatement statement, IResultSet result)
        {
            SqlQueryStatement select = statement.GetQuery().GetQuery().GetSelect();
            if (select == null)
                return result;
            int rowLimit = select.GetLimit();
            if (rowLimit < 0)
                return result;
            // Paged results keep their paging through PagedResultSet; all others get
            // RowLimitedResultSet.
            if (result is IPageResult)
            {
                return new PagedResultSet((IPageResult)result, rowLimit);
            }
            return new RowLimitedResultSet(result, rowLimit);
        }

        /// <summary>
        /// Uses the same test as JoinedUpdateWithFromTable: a SET value counts only when it is a
        /// SELECT sub-query that is not SELECT INTO.
        /// </summary>
        private bool UpdateHasSubSelects(SqlUpdateStatement updateStatement)
        {
            foreach (SqlColumn column in updateStatement.GetColumns())
            {
                if (column.GetValueExpr() is SqlSubQueryExpression)
                {
                    SqlQueryStatement subQuery = ((SqlSubQueryExpression)column.GetValueExpr()).GetQuery();
                    if (subQuery is SqlSelectStatement && !(subQuery is SqlSelectIntoStatement))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Connection lifecycle is forwarded to next; a subclass can override these to intercept
        /// it.
        /// </summary>
        public virtual void Connect()
        {
            next.Connect();
        }
        public virtual void Disconnect()
        {
            next.Disconnect();
        }
        public virtual IDataAccess GetNext()
        {
            return this.next;
        }

        protected CancellationTracker GetCancelTracker()
        {
            return this.cancelTracker;
        }

        /// <summary>
        /// Each Core method asserts that next is set and then forwards to it; the public members
        /// further down call these, so a subclass overrides a Core method to change one operation.
        /// </summary>
        protected virtual bool GetAutoCommitCore()
        {
            Contract.A(this.next != null, "You should override the method: onGetAutoCommit");
            return this.next.GetAutoCommit();
        }
        protected virtual void SetAutoCommitCore (bool value)
        {
            Contract.A(this.next != null, "You should override the method: onSetAutoCommit");
            this.next.SetAutoCommit(value);
        }
        protected virtual void BeginTransactionCore ()
        {
            Contract.A(this.next != null, "You should override the method: onBeginTransaction");
            this.next.BeginTransaction();
        }
        protected virtual void CommitTransactionCore()
        {
            Contract.A(this.next != null, "You should override the method: onCommitTransaction");
            this.next.CommitTransaction();
        }
        protected virtual void RollbackTransactionCore()
        {
            Contract.A(this.next != null, "You should override the method: onRollbackTransaction");
            this.next.RollbackTransaction();
        }
        protected virtual int GetIsolationLevelCore()
        {
            Contract.A(this.next != null, "You should override the method: onGetIsolationLevel");
            return this.next.GetIsolationLevel();
        }
        protected virtual void SetIsolationLevelCore(int isolationLevel)
        {
            Contract.A(this.next != null, "You should override the method: onSetIsolationLevel");
            this.next.SetIsolationLevel(isolationLevel);
        }
        protected virtual TableInfo[] GetTablesCore(string catalog, string schema, string table, String[] types)
        {
            Contract.A(this.next != null, "You should override the method: onGetTables");
            return this.next.GetTables(catalog, schema, table, types);
        }
        protected virtual ColumnInfo[] GetColumnsCore(string catalog, string schema, string table, String column)
        {
            Contract.A(this.next != null, "You should override the method: onGetColumns");
            return this.next.GetColumns(catalog, schema, table, column);
        }
        protected virtual PrimaryKeyInfo[] GetPrimaryKeysCore(String catalog, String schema, String table)
        {
            Contract.A(this.next != null, "You should override the method: getPrimaryKeys");
            return this.next.GetPrimaryKeys(catalog, schema, table);
        }
        /// <summary>
        /// GetForeignKeysCore and GetIndexesCore are not virtual, so subclasses cannot override
        /// them as they can the others.
        /// </summary>
        protected ForeignKeyInfo[] GetForeignKeysCore(string catalog, string schema, string table, int direction)
        {
            Contract.A(this.next != null, "You should override the method: getForeignKeys");
            return this.next.GetForeignKeys(catalog, schema, table, direction);
        }
        protected IndexInfo[] GetIndexesCore(string catalog, string schema, string table)
        {
            Contract.A(this.next != null, "You should override the method: onGetIndexes");
            return this.next.GetIndexes(catalog, schema, table);
        }
        protected virtual SpInfo[] GetProceduresCore(String catalog, String schema, String procedure)
        {
            Contract.A(this.next != null, "You should override the method: onGetProcedures");
            return this.next.GetProcedures(catalog, schema, procedure);
        }
        protected virtual SpParameterInfo[] GetProcedureParametersCore(String catalog, String schema, String procNamePattern)
        {
            Contract.A(this.next != null, "You should override the method: onGetProcedureParameters");
            return this.next.GetProcedureParameters(catalog, schema, procNamePattern);
        }
        protected virtual SpInfo[] GetFunctionsCore(String catalog, String schema, String functionNamePattern)
        {
            Contract.A(this.next != null, "You should override the method: onGetFunctions");
            return this.next.GetFunctions(catalog, schema, functionNamePattern);
        }
        protected virtual SpParameterInfo[] GetFunctionParametersCore(String catalog, String schema, String functionNamePattern)
        {
            Contract.A(this.next != null, "You should override the method: onGetFunctionParameters");
            return this.next.GetFunctionParameters(catalog, schema, functionNamePattern);
        }

        /// <summary>
        /// Prints the operation rank, then what the evaluation could not support. With no per-rank
        /// map, it prints the flat element list after "Unsupported"; otherwise it prints one group
        /// per rank.
        /// </summary>
        public static void TracePushLevel(IQueryEvaluationResult qrr, OperationRank operation)
        {
            if (!QueryExecutionModel.TracingEnabled)
                return;
                Console.Out.WriteLine("Pushing level -> " + operation);
                IndexMap<OperationRank, ItemList3<object>> mapByOperationRank = qrr.GetUnsupportedOperations();
                if (mapByOperationRank == null)
                {
                    Console.Out.Write("Unsupported");
                    QueryExecutionModel.TraceElements(qrr.GetUnsupportedElements());
                }
                else
                {
                    QueryExecutionModel.TraceUnsupportedOperations(mapByOperationRank);
                }
        }
        /// <summary>
        /// Prints each distinct element once, using HashSet equality, formatted by its kind. The
        /// two PartialMarkers are matched by reference. Null input or an Sl() of 0 prints nothing.
        /// </summary>
        private static void TraceElements(ItemList3<object> subset)
        {
            if (subset == null || subset.Sl() == 0)
                return;

                SqlBuilder bui = SqlBuilder.CreateBuilder();
                StringBuilder temp = new StringBuilder("\telements:\n");
                HashSet<object> subsetDic = new HashSet<object>();
                using (CollectionEnumerator<object> iterator = subset.i())
                {
                    while (iterator.MoveNext())
                    {
                        object o = iterator.get_Current();
                        if (subsetDic.Contains(o)) {
                            continue;
                        }
                        subsetDic.Add(o);
                        if (o is SqlCriteria)
                        {
                            temp.Append("\t\tSqlCriteria: ").Append(bui.BuildExpr((SqlCriteria)o));
                        } else if (o is SqlCondition) {
                            temp.Append("\t\tSqlCondition: ").Append(bui.BuildExpr((SqlCondition)o));
                        } else if (o is SqlColumn) {
                            temp.Append("\t\tSqlColumn: ").Append(bui.BuildExpr((SqlColumn)o));
                        } else if (o is SqlTable) {
                            temp.Append("\t\tSqlTable: ").Append(bui.BuildTable((SqlTable)o));
                        } else if (o == PartialMarkers.f) {
                            temp.Append("\t\tWHERE (partial only)");
                        } else if (o == PartialMarkers.c) {
                            temp.Append("\t\tGROUP BY (partial)");
                        } else if (o is SqlJoin) {
                            temp.Append("\t\tSqlJoin: ").Append(bui.BuildExpr(((SqlJoin)o).GetCondition()));
                        } else {
                            temp.Append("\t\t ").Append(o);
                        }
                        temp.Append("\n");
                    }
                }
                Console.Out.Write(temp.ToString());
        }
        /// <summary>
        /// Prints a heading and the element list for each rank returned by s. A null map, or one
        /// whose G returns 0, prints nothing.
        /// </summary>
        private static void TraceUnsupportedOperations(IndexMap<OperationRank, ItemList3<object>> mapByOperationRank)
        {
            if (mapByOperationRank == null || mapByOperationRank.G() == 0)
                return;

            foreach (OperationRank iterator in mapByOperationRank.s())
            {
                Console.Out.WriteLine("Unsupported '"+iterator+"'");
                QueryExecutionModel.TraceElements(mapByOperationRank.i(iterator));
            }
        }
        
        /// <summary>
        /// Forwarding is possible only to a DataAccessBase; UNION statements are always handled
        /// locally.
        /// </summary>
        private bool ShouldDelegate(SqlStatement stmt)
        {
            return this.nextIsDataAccessBase && !(stmt is SqlSelectUnionStatement);
        }
        /// <summary>
        /// Registers seventeen function objects on the connection, and does nothing when the
        /// connection is null.
        /// </summary>
        private void AddBuiltinMethods()
        {
            if (this.connection == null)
            {
                return;
            }
            this.connection.RegisterFunction(new RegisteredFunction1());
            this.connection.RegisterFunction(new RegisteredFunction2());
            this.connection.RegisterFunction(new RegisteredFunction3());
            this.connection.RegisterFunction(new RegisteredFunction4());
            this.connection.RegisterFunction(new RegisteredFunction5());
            this.connection.RegisterFunction(new RegisteredFunction6());
            this.connection.RegisterFunction(new RegisteredFunction7());
            this.connection.RegisterFunction(new RegisteredFunction8());
            this.connection.RegisterFunction(new RegisteredFunction9());
            this.connection.RegisterFunction(new RegisteredFunction10());
            this.connection.RegisterFunction(new RegisteredFunction11());
            this.connection.RegisterFunction(new RegisteredFunction12());
            this.connection.RegisterFunction(new RegisteredFunction13());
            this.connection.RegisterFunction(new RegisteredFunction14());
            this.connection.RegisterFunction(new RegisteredFunction15());
            this.connection.RegisterFunction(new RegisteredFunction16());
            this.connection.RegisterFunction(new RegisteredFunction17());
        }

        /// <summary>
        /// Prefers a statement created by next; when next is null or returns null, a
        /// FallbackStatement over this connection is used.
        /// </summary>
        public IDataStatement CreateStatement(SQLQuery query)
        {
            IDataStatement stmt = this.next == null ? null : this.next.CreateStatement(query);
            if (stmt != null)
            {
                return stmt;
            }
            return new FallbackStatement(this.GetConnection(), query);
        }

        public PreparedResult PrepareQuery(IDataStatement st)
        {
            return null; //cannot perform preparing at the EM level
        }

        /// <summary>
        /// The public IDataAccess members below only call their Core counterparts, so behaviour is
        /// changed by overriding the Core methods.
        /// </summary>
        public CatalogInfo[] GetCatalogs()
        {
            return this.GetCatalogsCore();
        }

        public SchemaInfo[] GetSchemas(String catalogFilterValue)
        {
            return this.GetSchemasCore(catalogFilterValue);
        }

        public void TestConnection()
        {
            this.TestConnectionCore();
        }

        public bool GetAutoCommit()
        {
            return this.GetAutoCommitCore();
        }

        public void SetAutoCommit(bool value)
        {
            this.SetAutoCommitCore(value);
        }

        public void BeginTransaction()
        {
            this.BeginTransactionCore();
        }

        public void CommitTransaction()
        {
            this.CommitTransactionCore();
        }

        public void RollbackTransaction()
        {
            this.RollbackTransactionCore();
        }

        public int GetIsolationLevel()
        {
            return this.GetIsolationLevelCore();
        }

        public void SetIsolationLevel(int isolationLevel)
        {
            this.SetIsolationLevelCore(isolationLevel);
        }

        /// <summary>
        /// Nothing is reset; the call returns at once.
        /// </summary>
        public void Reset()
        {
            return;
        }

        public TableInfo[] GetTables(string catalog, string schema, string table, String[] types)
        {
            return this.GetTablesCore (catalog, schema, table, types);
        }

        /// <summary>
        /// Dummy table names are answered here from DummyResultSet's metadata and never reach next.
        /// </summary>
        public ColumnInfo[] GetColumns(string catalog, string schema, string table, String column)
        {
            if (DummyResultSet.IsDummyName(table)) {
                return DummyResultSet.CreateResultSet().GetMetadata();
            } else {
            return this.GetColumnsCore(catalog, schema, table, column);
            }
        }

        public PrimaryKeyInfo[] GetPrimaryKeys(String catalog, String schema, String table)
        {
            return this.GetPrimaryKeysCore(catalog, schema, table);
        }

        public ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int direction)
        {
            return this.GetForeignKeysCore(catalog, schema, table, direction);
        }

        public IndexInfo[] GetIndexes(string catalog, string schema, string table)
        {
            return this.GetIndexesCore(catalog, schema, table);
        }

        public SpInfo[] GetProcedures(String catalog, String schema, string procedure)
        {
            return GetProceduresCore(catalog, schema, procedure);
        }

        public SpParameterInfo[] GetProcedureParameters(String catalog, String schema, String procNamePattern)
        {
            return this.GetProcedureParametersCore(catalog, schema, procNamePattern);
        }

        public SpInfo[] GetFunctions(String catalog, String schema, String functionNamePattern)
        {
            return GetFunctionsCore(catalog, schema, functionNamePattern);
        }

        public SpParameterInfo[] GetFunctionParameters(String catalog, String schema, String functionNamePattern)
        {
            return this.GetFunctionParametersCore(catalog, schema, functionNamePattern);
        }

        /// <summary>
        /// Cancellation is forwarded to next only when next exists and policy.Si() returns true.
        /// Otherwise G is called on the tracker shared with the operations this instance created.
        /// </summary>
        public void CancelQuery(IDataStatement statement)
        {
            if (this.next != null && this.policy.Si())
            {
                this.next.CancelQuery(statement);
                return;
            }
            this.GetCancelTracker().G();
        }

        /// <summary>
        /// Unlike the other Core methods, these three have no assertion, so a null next surfaces as
        /// a NullReferenceException.
        /// </summary>
        public virtual CatalogInfo[] GetCatalogsCore()
        {
            return this.next.GetCatalogs();
        }

        public virtual SchemaInfo[] GetSchemasCore(String catalog)
        {
            return this.next.GetSchemas(catalog);
        }

        public virtual void TestConnectionCore()
        {
            this.next.TestConnection();
        }

        private sealed class SelectChecker
        {
            /// <summary>
            /// A query counts as SELECT only when its statement type compares equal to
            /// StatementType.SELECT.
            /// </summary>
            public static bool IsSelectQuery(SQLQuery query)
            {
                return query.GetQuery().GetStatementType().CompareTo(StatementType.SELECT) == 0;
            }
        }
    }
}
