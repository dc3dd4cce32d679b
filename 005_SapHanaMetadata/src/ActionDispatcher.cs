/*
 * Holds at most one pending call to an FtpSession, with its arguments, and makes it later when
 * Dispatch runs. Each Queue method stores its arguments and sets MethodId to a value from 1 to 4,
 * and Dispatch picks the session method from that value. A second Queue call before Dispatch
 * replaces the first request. IsIdle reports whether a request is still waiting. Dispatch passes
 * oLink to ReaderFactory.v every time, even when nothing was queued.
 */
using SapHana.Metadata;
namespace SapHana.Metadata
{    // Holds one pending session callback so that it can be run later
     // through Dispatch, after which the held link is released.
     internal sealed class ActionDispatcher
    {
        private FtpSession session;
        private object oLink;
        /// <summary>
        /// 0 means no request is waiting. Values 1 to 4 choose OnStartTransfer, AddListEntry,
        /// OnTransferData or OnEndTransfer in Dispatch.
        /// </summary>
        private int MethodId = 0;
        private int iTimeOut;
        private bool bolPassiveMode;
        private long size;
        private long offset;
        private string strHost = "";
        private string strUserName = "";
        /// <summary>
        /// Dispatch does not clear buf, so it keeps the last queued chunk's array until the next
        /// QueueChunk call.
        /// </summary>
        private byte[] buf = ConnectionContext.h;
        private string strRemoteSep = "";
        
        internal ActionDispatcher(FtpSession session, object oLink)
        {
            this.session = session;
            this.oLink = oLink;
        }
        
        // Runs the queued invocation, if any, and releases the link.
        internal void Dispatch()
        {
            // The id is copied and reset before the session call. A second Dispatch then does
            // nothing, and a request queued from inside the session callback is not wiped out
            // afterwards.
            int iMethodId = MethodId;
            
            MethodId = 0;
            
            switch (iMethodId)
            {
            case 1:	
                session.OnStartTransfer( iTimeOut );
                break;

            case 2:	
                session.AddListEntry(this.strHost, this.strUserName, this.bolPassiveMode,this.size,this.strRemoteSep);
                break;
            
            case 3:	
                session.OnTransferData( iTimeOut, offset, buf);
                break;
            
            case 4:	
                session.OnEndTransfer( iTimeOut );
                break;
            }
            
            // This runs whatever the id was, including 0 or an unknown value.
            ReaderFactory.v( oLink );
        }

        // Test to see if the queued invocation has run.
        internal bool IsIdle()
        {
            return MethodId == 0;
        }
        
        // Queue an operation
        internal void QueueProgress ( int iTimeOut )
        {
            this.iTimeOut = iTimeOut;
            MethodId = 1;
        }

        internal void QueueRequest( string strHost, string strUserName, bool bolPassiveMode, long size, string strRemoteSep)
        {
            this.strHost = strHost;
            this.strUserName = strUserName;
            this.bolPassiveMode = bolPassiveMode;
            this.size = size;
            this.strRemoteSep = strRemoteSep;
            MethodId = 2;
        }
        
        internal void QueueChunk ( int iTimeOut, long offset, byte[] buf)
        {
            this.iTimeOut = iTimeOut;
            this.offset = offset;
            // Only the array reference is stored, not a copy, so the caller must not change the
            // buffer before Dispatch runs.
            this.buf = buf;
            MethodId = 3;
        }
        
        internal void QueueFinish ( int iTimeOut )
        {
            this.iTimeOut = iTimeOut;
            MethodId = 4;
        }
    }
}
