// Stand-in for commands over SSH exec channels: it refuses to open the session and its channels (NotSupportedException).
using System;

namespace SapHana.Metadata
{
    /// <summary>
    /// Stand-in for the SSH client engine that runs one command per call on an exec channel. The
    /// plain part is real: the session state (command s, exit flag gtn, timeout bqi, terminal
    /// settings r, gtq, gtr, gts and gtl, line ending v), the attached handler and the error
    /// report wT. Opening the SSH session and its channels (wQ(true), xx, GN, n, K, J, e and the
    /// channel's Iq and Is) is not joined to the library's SSH client xCj, which opens only
    /// direct-tcpip channels: those throw NotSupportedException naming CommandSessionBase. The Forward members are the events
    /// a subclass relays; here they have no listener.
    /// </summary>
    internal abstract class CommandSessionBase : ConnectionContext
    {
        private const string Unsupported = "CommandSessionBase: running a command over SSH is not joined to the library's SSH client (xCj), which opens only direct-tcpip channels.";

        /// <summary>An exec channel of the session.</summary>
        internal sealed class Channel
        {
            public void Iq()
            {
                throw new NotSupportedException(Unsupported);
            }

            public void Is()
            {
                throw new NotSupportedException(Unsupported);
            }
        }

        protected internal readonly object State;
        protected internal object Handler;
        protected internal bool AutoConnect;
        protected internal bool T;
        protected internal bool gtk;
        protected internal bool gtn;
        protected internal int bqi;
        protected internal string s;
        protected internal string l;
        protected internal string r = "vt100";
        protected internal int gtq = 80;
        protected internal int gtr = 24;
        protected internal int gts;
        protected internal byte[] gtl;
        protected internal Channel L;
        private bool connected;

        protected CommandSessionBase(object owner, object state) : base(owner)
        {
            State = state;
        }

        public abstract void ExecuteCommand(string command);

        public void q(bool autoConnect)
        {
            AutoConnect = autoConnect;
        }

        public virtual void ResetState()
        {
            gtn = false;
            s = null;
            L = null;
        }

        public virtual void AttachHandler(object handler)
        {
            Handler = handler;
        }

        public virtual void DetachHandler()
        {
            Handler = null;
        }

        protected internal virtual string HandleControlRequest(ArgumentReader request)
        {
            return GetProperty(request);
        }

        public bool Ik()
        {
            return connected;
        }

        public string v()
        {
            return "\r\n";
        }

        public void G()
        {
            gtn = false;
        }

        public void wQ(bool connect)
        {
            if (connect)
            {
                throw new NotSupportedException(Unsupported);
            }
            connected = false;
            L = null;
        }

        public void xx()
        {
            throw new NotSupportedException(Unsupported);
        }

        public void xQ()
        {
            L = null;
        }

        public Channel GN(string type)
        {
            throw new NotSupportedException(Unsupported);
        }

        public void n(Channel channel, string terminal, int columns, int rows, int width, string modes)
        {
            throw new NotSupportedException(Unsupported);
        }

        public void K(Channel channel, string request, string command)
        {
            throw new NotSupportedException(Unsupported);
        }

        public void J()
        {
            throw new NotSupportedException(Unsupported);
        }

        public void e(string input)
        {
            throw new NotSupportedException(Unsupported);
        }

        public void km()
        {
            s = null;
        }

        public void wT(ArchiveException error)
        {
            ForwardError(error.H(), error.Message);
            throw error;
        }

        public virtual void ForwardSignal(int code, string message)
        {
        }

        public virtual void ForwardRequest(int code, string message)
        {
        }

        public virtual void ForwardError(int code, string message)
        {
        }

        public virtual void ForwardData(byte[] data)
        {
        }

        public virtual void ForwardExtendedData(byte[] data)
        {
        }
    }
}
