/*
 * Wraps the inner data access m with cluster failover driven by a ClusterManager. Connect,
 * TestConnection and BeginTransaction retry in a loop for as long as manager.J yields a non-null
 * exception for the failure, passing that value and the operation name to manager.u. CreateProxy
 * builds a DelegateInvoker that applies the same loop to methods invoked through it. The state and
 * inTransaction fields are shared: Connect advances state to ready, and while inTransaction is set
 * the invoker rethrows instead of retrying. After a retried failure outside Connect,
 * SyncAfterSwitch clears inTransaction and marks the manager's lease failed.
 */
using System;

using EvdeFen.Sql;

namespace SapHana.Metadata {
    internal class ClusterDataAccess : ForwardingDataAccess, IRelationalDataAccess {
        private ClusterManager manager;
        /// <summary>
        /// Holds StateDisconnected, StateConnected or StateReady. Connect loops until it reaches
        /// StateReady, and Disconnect resets it to StateDisconnected even when m.Disconnect throws.
        /// </summary>
        private int state;
        /// <summary>
        /// Set by BeginTransaction and cleared by commit, rollback, Connect and SyncAfterSwitch;
        /// while it is true, DelegateInvoker does not retry.
        /// </summary>
        private bool inTransaction;
        /// <summary>
        /// Captured from m on each successful Connect.
        /// </summary>
        private int isolationLevel;

        private static readonly int StateDisconnected = 0;
        private static readonly int StateConnected = 1;
        private static readonly int StateReady = 2;
        private static readonly string LogModule = "[Cluster]";

        public override void CreateProxy() {
            this.v = new DelegateInvoker(this, this.m, this.jff);
        }

        public override void TestConnection() {
            // Without a live connection the check is a full round trip: connect, then disconnect
            // in finally, so the object ends disconnected whether the probe passed or threw.
            if(state == StateDisconnected) {
                try {
                    Connect();
                } finally {
                    Disconnect();
                }
            } else {
                // With a live connection, the loop retries until m.TestConnection succeeds or
                // manager.J returns null, in which case the original exception is rethrown.
                while(true) {
                    try {
                        this.m.TestConnection();
                    } catch (Exception e) {
                        Exception cause = manager.J(e);
                        if(cause != null) {
                            manager.u(cause, "testConnection");
                            this.SyncAfterSwitch();
                            continue;
                        }
                        throw;
                    }
                    break;
                }
            }
        }

        public override void Connect() {
            if(this.manager == null) {
                throw new EM(LogModule, "The instance of ClusterManager cannot be empty.");
            }
            // manager.u and manager.y each run once, before any connect attempt.
            manager.u();
            manager.y();
            while(state != StateReady) {
                try {
                    // State only moves forward. If GetIsolationLevel fails after m.Connect
                    // succeeded, the next pass sees StateConnected and skips reconnecting: a first
                    // pass that connects and then fails leaves state at 1, and the second pass
                    // only rereads the isolation level.
                    if(state == StateDisconnected) {
                        this.m.Connect();
                        state = StateConnected;
                    }
                    isolationLevel = this.m.GetIsolationLevel();
                    inTransaction = false;
                    state = StateReady;
                } catch (Exception e) {
                    Exception cause = this.manager.J(e);
                    if(cause != null) {
                        // Unlike TestConnection and BeginTransaction, a retried Connect does not
                        // call SyncAfterSwitch.
                        manager.u(cause, "connect");
                        continue;
                    }
                    throw;
                }
            }
        }

        public override void Disconnect() {
            try {
                this.m.Disconnect();
            } catch(Exception e) {
                // The failure is logged at level 1 and rethrown, but the finally block still runs.
                LogMessage(1, "Failed to execute method disconnect, error message: {0}", new object[] {StringUtil.aMI(e)});
                throw;
            } finally {
                this.state = StateDisconnected;
                // manager.K runs on every Disconnect, whether or not m.Disconnect succeeded.
                this.manager.K();
            }
        }

        public override void Reset() {
            this.m.Reset();
        }

        public override void BeginTransaction() {
            while(true) {
                try {
                    this.m.BeginTransaction();
                    // inTransaction is set only after m.BeginTransaction returns, so a failure
                    // here is retried like an ordinary call.
                    this.inTransaction = true;
                } catch (Exception e) {
                    Exception cause = this.manager.J(e);
                    if(cause != null) {
                        this.manager.u(cause, "beginTransaction");
                        this.SyncAfterSwitch();
                        continue;
                    }
                    throw;
                }
                break;
            }
        }

        public override void CommitTransaction() {
            try {
                // Commit and rollback are not retried. A failure is logged at level 5 and
                // rethrown, with inTransaction left as it was.
                this.m.CommitTransaction();
            } catch(Exception e) {
                LogMessage(5, "Failed to commit transaction, error message: {0}", new object[] {StringUtil.aMI(e)});
                throw e;
            }
            this.inTransaction = false;
            // Only a successful commit reaches manager.B and then SyncAfterSwitch.
            this.manager.B();
            this.SyncAfterSwitch();
        }

        public override void RollbackTransaction() {
            try {
                m.RollbackTransaction();
            } catch (Exception e) {
                LogMessage(5, "Failed to rollback transaction, error message: {0}", new object[] {StringUtil.aMI(e)});
                throw e;
            }
            this.inTransaction = false;
        }

        private void SyncAfterSwitch() {
            while(true) {
                // Loops until the lease from manager.O reports failure. A lease that has not yet
                // failed gets inTransaction cleared and MarkFailed called. If that throws and
                // manager.J gives a cause, the cause is logged and passed to manager.u, and a
                // fresh lease is fetched.
                LeaseState lease = manager.O();
                if(lease.IsFailed()) {
                    break;
                }
                try {
                    inTransaction = false;
                    lease.MarkFailed();
                } catch (Exception e) {
                    Exception cause = this.manager.J(e);
                    if(cause != null) {
                        LogMessage(1, "Switch successfully, but failed to update the transaction status, error message: {0}", new object[] {StringUtil.aMI(cause)});
                        manager.u(cause, "onChannelSwitched");
                        continue;
                    }
                    throw;
                }
                break;
            }
        }

        private void LogMessage(int level, string format, params object[] args) {
            if(this.jff.GetLogger() != null) {
                this.jff.GetLogger().Log(level, LogCategory.K.J(LogModule), format, args);
            }
        }

        public IResultSet GetRelationalCatalogs(string pattern) {
            // The relational calls pass through only when m implements IRelationalDataAccess;
            // otherwise the two queries return null and ChangeCatalog does nothing.
            if(this.m is IRelationalDataAccess) {
                return ((IRelationalDataAccess) this.m).GetRelationalCatalogs(pattern);
            }
            return null;
        }

        public IResultSet GetRelationalUsers(string pattern) {
            if(this.m is IRelationalDataAccess) {
                return ((IRelationalDataAccess) this.m).GetRelationalUsers(pattern);
            }
            return null;
        }

        public void ChangeCatalog(string catalog) {
            if(this.m is IRelationalDataAccess) {
                ((IRelationalDataAccess) this.m).ChangeCatalog(catalog);
            }
        }

        internal sealed class DelegateInvoker : DataAccessInvoker {
            private ClusterDataAccess owner;
            private IDataAccess access;
            private IDataConnection connection;

            public DelegateInvoker(ClusterDataAccess owner, IDataAccess access, IDataConnection connection) : base() {
                this.owner = owner;
                this.access = access;
                this.connection = connection;
            }

            /// <summary>
            /// DynamicInvoke wraps an exception thrown by the target in a
            /// TargetInvocationException, which is why the failure is rethrown through
            /// InnerException.
            /// </summary>
            public override object InvokeWithRetry(Delegate method, object[] args) {
                object obj = null;
                while(true) {
                    try {
                        obj = method.DynamicInvoke(args);
                    } catch(Exception e) {
                        // Inside a transaction the failure is rethrown at once, without consulting
                        // the manager.
                        if(owner.inTransaction) {
                            throw e.InnerException;
                        }
                        Exception cause = owner.manager.J(e);
                        if(cause != null) {
                            string methodName = method.Method.Name;
                            owner.manager.u(cause, methodName);
                            owner.SyncAfterSwitch();
                            // For prepareQuery and executeQuery, the first argument is replaced
                            // before retrying. The old statement is closed (a close error is only
                            // logged at level 3), and owner.CreateStatement builds a new one from
                            // the same query. If that argument is not a statement, an exception is
                            // thrown instead.
                            if(StringUtil.SD(methodName, "prepareQuery") || StringUtil.SD(methodName, "executeQuery")) {
                                if(args[0] is IDataStatement) {
                                    try {
                                        ((IDataStatement) args[0]).Close();
                                    } catch(Exception closeError) {
                                        if(connection.GetLogger() != null) {
                                            connection.GetLogger().Log(3, LogCategory.K.J(LogModule), "Failed to close current statement, error message: {0}", new object[] {StringUtil.aMI(closeError)});
                                        }
                                    }
                                    args[0] = owner.CreateStatement(((IDataStatement) args[0]).GetQuery());
                                } else {
                                    throw new Exception(StringUtil.HV("Invalid method name: {0}", methodName));
                                }
                            }
                            // There is no retry limit: the loop repeats while manager.J keeps
                            // yielding a cause.
                            continue;
                        } else {
                            throw e.InnerException;
                        }
                    }
                    break;
                }
                return obj;
            }
        }
    }
}
