/*
 * Runs one command string under the session's lock and routes the session's signals, requests,
 * errors and output bytes to an OutputSink taken from the owner or from an attached handler.
 * ExecuteCommand appends the v() suffix when missing, calls xx() until Ik() is true, opens a
 * channel with GN("session"), sends "exec" with the command, and, when bqi is positive, waits in
 * WaitForExit until gtn is true. Control requests "CommandHasExited" and "CloseStdIn" are answered
 * here and any other goes to the base class. The Forward methods do nothing while no sink is set.
 */
using System;

namespace SapHana.Metadata {
    internal sealed class CommandSession: CommandSessionBase {
        private OutputSink outputSink;

        /// <summary>
        /// The sink is set only when owner is an OutputSink; otherwise output is dropped until
        /// AttachHandler supplies one.
        /// </summary>
        public CommandSession(Object owner, Object state) : base(owner, state) {
            if (owner is OutputSink) {
                outputSink = (OutputSink)owner;
            }
            q(true);
            this.i(true);
            T = false;
            gtk = false;
        }

        public override void ResetState() {
            base.ResetState();
            T = false;
        }

        public override void AttachHandler(Object handler) {
            if (handler is OutputSink) {
                outputSink = (OutputSink)handler;
            }
            base.AttachHandler(handler);
        }

        public override void DetachHandler() {
            outputSink = null;
            base.DetachHandler();
        }

        /// <summary>
        /// "CommandHasExited" returns gtn as text; "CloseStdIn" waits for exit and then calls xQ()
        /// even if the wait throws, returning an empty string.
        /// </summary>
        protected internal override String HandleControlRequest(ArgumentReader request) {
            if (request.L("CommandHasExited")) {
                return gtn.ToString() ?? "";
            } else if (request.L("CloseStdIn")) {
                try {
                    WaitForExit();
                } finally {
                    xQ();
                }
            } else {
                return base.HandleControlRequest(request);
            }
            return "";
        }

        public override void ExecuteCommand(String command) {
            lock (this.SyncRoot) {
                // Captured before any step changes the mode, so the finally block calls wQ(false)
                // only when Ik() was false on entry and bqi was positive.
                bool restoreMode = !Ik() && bqi > 0;
                // A null or empty command does nothing and reports no error.
                if (command != null && command.Length > 0) {
                    try {
                        G();
                        // The ordinal comparison keeps the culture from affecting the suffix
                        // check, so the suffix is never appended twice.
                        if (!command.EndsWith(v(), StringComparison.Ordinal)) {
                            command = command + v();
                        }
                        s = command;

                        if (!Ik()) {
                            wQ(true);
                        }
                        // Blocks while holding SyncRoot until Ik() returns true; there is no
                        // timeout.
                        while (!Ik()) {
                            this.xx();
                        }

                        // With bqi at zero, xQ() runs before the command is sent; otherwise it
                        // runs after the wait, in the finally block.
                        if (bqi == 0) {
                            xQ();
                        }

                        L = GN("session");
                        if (gtk) {
                            n(L, this.r, gtq, gtr, gts, StringUtil2.RM(gtl));
                        }
                        K(L, "exec", s);
                        J();
                        if (!StringUtil2.fL(l)) {
                            e(l);
                        }
                        L.Iq();

                        if (bqi > 0) {
                            WaitForExit();
                        }
                    } catch (Exception ex) {
                        String message = "Error executing command: " + ArchiveException.H(ex);
                        if (ex is ArchiveException && ((ArchiveException)ex).H() == 301) {
                            message = ArchiveException.H(ex);
                        }
                        wT(new ArchiveException(ex, 1033, message));
                    } finally {
                        if (restoreMode) {
                            wQ(false);
                        }
                        if (bqi > 0) {
                            xQ();
                        }
                        km();
                    }
                }
            }
        }

        /// <summary>
        /// Loops until gtn is true and throws code 1001 if Ik() turns false first; errors from
        /// L.Is() are forwarded instead of thrown, and L is cleared on every path.
        /// </summary>
        private void WaitForExit() {
            lock (this.SyncRoot) {
                while (!gtn) {
                    this.xx();
                    if (gtn) {
                        break;
                    }
                    if (!Ik()) {
                        L = null;
                        String message = "Command execution failed: server disconnected before the process exited.";
                        throw new ArchiveException(1001, message);
                    }
                }
                try {
                    if (L != null) {
                        L.Is();
                    }
                } catch (ArchiveException ex) {
                    this.ForwardError(ex.H(), ex.L());
                } finally {
                    L = null;
                }
            }
        }

        /// <summary>
        /// This method and the other Forward methods silently drop the call when no sink is
        /// attached.
        /// </summary>
        public override void ForwardSignal(int code, String message) {
            if (outputSink != null) {
                outputSink.fM(code, message);
            }
        }

        public override void ForwardRequest(int code, String message) {
            if (outputSink != null) {
                outputSink.fS(code, message);
            }
        }

        public override void ForwardError(int code, String message) {
            if (outputSink != null) {
                outputSink.fc(code, message);
            }
        }

        public override void ForwardData(byte[] data) {
            if (outputSink != null) {
                outputSink.Ep(data);
            }
        }

        public override void ForwardExtendedData(byte[] data) {
            if (outputSink != null) {
                outputSink.Ew(data);
            }
        }
    }
}
