/*
 * Runs the data connection of an FtpSession, and the current state picks what each transfer does.
 * In state 2 (send), OnConnectResult reads from the reader stream and sends it chunk by chunk. In
 * state 3, ProcessResponseData writes received bytes to the writer stream. In state 1, each
 * received chunk goes to the session whole, and states 4 to 6 decode the chunk and pass it to
 * ParseListLine. Begin or Resume(true) sets activating, and OnConnectResult waits until
 * ClearFinished clears it. An optional ZlibCompressor wraps data in both directions until it is
 * turned off or the connection is lost.
 */
using System;
using System.IO;
using System.Net.Sockets;
using SapHana.Metadata;
namespace SapHana.Metadata
{    /// <summary>
     /// This class specializes the base stream handler for use in implementing data transfers.
     /// </summary>
    internal sealed class TransferSession : StreamHandlerBase
    {
        /// <summary>
        /// States 4 to 6 have no named constant and appear only as literals in SetState and
        /// ProcessResponseData.
        /// </summary>
        private const int SESSION_MODE_NONE = 0;
        private const int SESSION_MODE_RECV_DIR = 1;
        private const int SESSION_MODE_SEND_START = 2;
        private const int SESSION_MODE_RECV_START = 3;

        /// <summary>
        /// The owner session that controls execution of this 
        /// data controller.
        /// </summary>
        private FtpSession session;
        /// <summary>
        /// This counts across chunks and is changed elsewhere only by SetBytesDone. When sending it
        /// counts bytes before compression; when receiving it counts bytes after decompression.
        /// </summary>
        private long bytesDone;
        private int state;
        private ContentStream reader;
        private ContentStream writer;
        /// <summary>
        /// OnConnectResult keeps pumping events while this is true and the link is up. Only
        /// ClearFinished sets it back to false.
        /// </summary>
        private bool activating;
        
        /// <summary>
        /// This is non-null only between ToggleLineSplit(true, ...) and either
        /// ToggleLineSplit(false, ...) or OnConnectionLost.
        /// </summary>
        private ZlibCompressor compressor;
        /// <summary>
        /// Incomplete line left over from the previous chunk of listing data.
        /// </summary>
        private string partialLine;
        
        /// <summary>
        /// When true, the send loop keeps polling the reader after it runs dry, and progress is
        /// reported as -1 rather than a byte count.
        /// </summary>
        private bool follow;
        
        /// <summary>
        /// This is passed to DateTimeFormatter.B to build the send loop's timer.
        /// </summary>
        private int readMode = 1;

        #region Construction and Destruction
        /// <summary>
        /// Constructs the data controller.
        /// </summary>
        /// <param name="f">Ftp session that manages this data controller.</param>
        public TransferSession(FtpSession f , object o) : base(o)
        {
            this.session = f;
            SA(true);
            qA(65536);
        }

        public override void Release ( bool bLog )
        {
            // The session is cleared first, so ReportError forwards nothing while the base class
            // is released. Exceptions thrown during that release are dropped.
            this.session = null;
            
            try
            {
                base.Release( bLog );
            }
            catch ( System.Exception ) { }
        }
            
        #endregion

        public void Begin()
        {
            this.pu(this.session.IsReuseSslSession());

            if (this.session.IsReusePiSslSession())
                J(this.session.s());
            
            base.W(this.session.IsDisconnectWhenSslComplete());
            // Begin calls fd only when StringUtil2.fL rejects session.cfw, whereas Resume calls it
            // every time.
            if (!StringUtil2.fL( this.session.cfw))
                fd(this.session.kT());
            
            fV(false);
            activating = true;
            
            s(true,false);
        }

        public override void Resume(bool bKeepAlive)
        {
            this.pu(this.session.IsReuseSslSession());

            if (this.session.IsReusePiSslSession())
                J(this.session.s());
            
            base.W(this.session.IsDisconnectWhenSslComplete());

            fd(this.session.kT());
            
            fV(false);

            // Without keep-alive, activating keeps its current value, so OnConnectResult does not
            // wait on a new reply.
            if (bKeepAlive)
                activating = true;

            base.Resume(bKeepAlive);
        }

        public void ClearFinished () { activating = false;}

        public override void SetSendTimeout(int iTimeOut)
        {
            base.SetSendTimeout(iTimeOut);
        }

        /// <summary>
        /// Sets the source stream, the sending data action
        /// sends the data from the read stream.
        /// </summary>
        public void SetReader(ContentStream s){ reader = s; }

        /// <summary>
        /// Sets the destination stream, the receiving data action
        /// receives and writes the data to the write stream.
        /// </summary>
        public void SetWriter(ContentStream s){ writer = s; }

        public void SetBytesDone(long l){ bytesDone = l; }

        #region Callbacks forwarded to the session for control flow and status updates
        public override void ReportError(System.Exception e)
        {
            if (e != null && session != null)
                session.wT(e);
        }
        #endregion

        // Done from the Session class at the start of send and recv commands
        public int GetState()
        {
           return state;
        }

        public void SetState( int iMode )
        {
            // The value is stored first. States 1 to 3 and states 4 to 6 then set SA and qY in
            // opposite orders with opposite values, and any other value, such as 0, only changes
            // state.
            state = iMode;
            
            switch ( iMode )
            {
                case 1 :
                case 2 :
                case 3 :
                    SA( false );
                    qY( ConnectionContext.h );
                    break;
                    
                case 4 :
                case 5 :
                case 6 :
                    qY( ConnectionContext.x );
                    SA( true );
                    break;
            }
        }

        public void ToggleLineSplit(bool enable, int size)
        {
            if (enable)
            {
                compressor = new ZlibCompressor();
                // The size is scaled by 6/9 in double and then truncated; for example, size 100
                // gives 66.67, which becomes 66.
                compressor.G((int)(size / 9d * 6d));
                SA(false);
                qY(ConnectionContext.h);
                // Clearing the leftover stops text from an earlier listing being joined to this
                // one.
                partialLine = null;
                return;
            }

            // Disabling only releases the compressor and leaves the SA and qY settings as they
            // were.
            if (compressor != null)
            {
                compressor.H();
                compressor = null;
            }
        }

        public bool GetFollow()
        {
            return follow;
        }

        public void SetFollow(bool value)
        {
            follow = value;
        }

        public int GetReadMode()
        {
            return readMode;
        }

        public void SetReadMode(int value)
        {
            readMode = value;
        }

        // Passes listing data to the session, line by line when a
        // stream transformation is active.
        private void HandleListData(byte[] data, int mode)
        {
            // These are the bytes after decompression, saved before decoding.
            this.session.rawDirListData = data;
            string text = session.A().H(data);

            if (compressor != null)
            {
                string[] lines = StringUtil2.KE(text, "\r\n");
                for (int i = 0; i < lines.Length; i++)
                {
                    // When the text does not end in CRLF, the last element is held back as
                    // incomplete. If that element is also the only one, it is added to the earlier
                    // leftover. For example, leftover "ab" and a chunk "c" give leftover "abc",
                    // and a later "d\r\n" then parses "abcd".
                    if (i == lines.Length - 1 && !text.EndsWith("\r\n", StringComparison.Ordinal))
                    {
                        if (i == 0 && partialLine != null)
                            partialLine = partialLine + lines[i];
                        else
                            partialLine = lines[i];
                    }
                    else
                    {
                        // The first complete element finishes the line left over from the last
                        // chunk, so the leftover is used once and then cleared.
                        if (i == 0 && partialLine != null)
                        {
                            lines[i] = partialLine + lines[i];
                            partialLine = null;
                        }
                        this.session.ParseListLine(lines[i], mode);
                    }
                }
                return;
            }

            // Without a compressor, the whole decoded chunk is passed as one string, and
            // partialLine is not used.
            this.session.ParseListLine(text, mode);
        }

        protected internal override bool IsNotPaused()
        {
            return !IsConnected();
        }

        // This gets called when the data connection gets activated
        protected internal override bool HandleConnection(Socket socket)
        {
            string sIp = ReaderFactory.e(socket);			    // Get the data connection's remote ip (for Ipv4 or Ipv6)
            // When the peer address matches session.Jo() but differs from the session's remote
            // host, and PI SSL reuse is on, the session's host is recorded instead of the peer
            // address.
            if (sIp.Equals(this.session.Jo()) && !sIp.Equals(this.session.GetRemoteHost()) && this.session.IsReusePiSslSession())
            {
                SetRemoteHost(this.session.GetRemoteHost());
            }
            else
                SetRemoteHost(sIp);
                
            qc(ReaderFactory.L(socket));		    // Get the data connection remote port

            K(false);
            
            qT( socket );
            s(true,false);
            return true;
        }

        // Callback that implements the send, receive behaviours
        public override void OnConnectResult(int iStatus, string sMessage)
        {
            // While activation is in progress and the connection holds, this waits for the
            // server's preliminary reply, which clears activation.
            while(activating && IsConnected())
                this.DoEvents();
            
            if(!IsConnected())
            {
                // A failed connect with a nonzero status resets the state. A zero status leaves it
                // as it was for a later try.
                if(iStatus != 0)
                    state = SESSION_MODE_NONE;
                
                return;
            }
            
            // On the first call in SSL start mode 2, this only sets chy and calls pA(0). The
            // transfer happens on a later call, once chy is nonzero.
            if(this.GetSslStartMode()==2 && chy == 0)
            {
                chy = 2;
                this.pA(0);
                return;
            }
            
            if(session != null)
            {
                if(state == SESSION_MODE_SEND_START)
                {
                    try
                    {
                        session.OnStartTransfer(0);
                        
                        // A GT() value of 0 falls back to a 64 KiB buffer.
                        byte[] bufArray = new byte[(GT() == 0 ? 65536 : GT())];
                        int iCount = 0;
                        DateTimeFormatter t = new DateTimeFormatter().B( readMode );
                        bool bolInTimeOut = false;
                        
                        do
                        {
                            while( (iCount = reader.Yr(bufArray,0,bufArray.Length)) > 0 )
                            {
                                if(!IsConnected()) 
                                    break ;
                
                                if(compressor != null)
                                {
                                    byte[] compressed = compressor.K(bufArray,0,iCount);
                                    // Only the compressed length goes on the wire, but bytesDone
                                    // below adds the uncompressed count.
                                    K(compressed,0,compressed.Length,3);				// Send This Chunk
                                }
                                else
                                    K(bufArray,0,iCount,3);				// Send This Chunk
                                
                                bytesDone += iCount;
                                
                                session.OnTransferData(0,follow ? -1L : bytesDone,ConnectionContext.h);
                                
                                // The timer restarts after every chunk, so in follow mode the wait
                                // is timed from the last data read.
                                t = new DateTimeFormatter().B( readMode );
                            }
                            
                            // The outer loop repeats only in follow mode, when the last read
                            // returned nothing and the timer check is positive. A break on
                            // disconnect leaves iCount above zero, which ends the loop.
                            bolInTimeOut = (follow && iCount <= 0 && t.v( DateTimeFormatter.P() ) > 0 );
                            if(bolInTimeOut) 
                                session.DoEvents();
                        }
                        while( bolInTimeOut );
                        
                        return;
                    }
                    catch (IOException ioe)
                    {
                        // Read failures are reported to the session as ArchiveException 303, and
                        // other exceptions as OnError with the same code.
                        string msg = "Could not read LocalFile: " + ArchiveException.H(ioe);
                        this.session.wT( new ArchiveException(303, msg) );
                        return;
                    }
                    catch(System.Exception e)
                    {
                        this.session.OnError(303,e.Message);
                        return;
                    }
                    finally
                    {
                        // Because this is in finally, it runs after a successful send and after
                        // either caught error.
                        this.session.OnEndTransfer(0); // Let the controlling process know we've finished sending
                        s(false,false); // Close command connection if not keepalive
                    }
                }

                // Receiving states stop here. Their data is handled chunk by chunk in
                // ProcessResponseData according to state.
                session.OnStartTransfer(1);			// Set the time out to the data connection time out
                fV (true);			// Start the data after we set the TimeOut so it doesn't hang
            }
        }
        
        public override void OnConnectionLost(int iStatus, string sMessage)
        {
            // The send path has already called OnEndTransfer(0) in its finally block, so this call
            // is skipped for it.
            if(state != SESSION_MODE_SEND_START)
                this.session.OnEndTransfer(1);

            if ( compressor != null )
            {
                compressor.H();
                compressor = null;
            }
            // Each new transfer must set its mode again through SetState.
            state = SESSION_MODE_NONE;
        }
        
        // Receive callback
        public override void ProcessResponseData(byte[] bufArray, bool RN)
        {
            // Data is decompressed before it is counted and written.
            if ( compressor != null )
                bufArray = compressor.P(bufArray,0,bufArray.Length);

            bytesDone += bufArray.Length; //Track the number of bytes
            
            switch (state)
            {
                case SESSION_MODE_RECV_START:				// Get data and write to local file.
                    try
                    {
                        writer.Yh(bufArray,0,bufArray.Length);
                        this.session.OnTransferData(1,bytesDone,ConnectionContext.h);
                    }
                    catch (IOException e)
                    {
                        string msg = "Can't write to LocalFile: " + ArchiveException.H(e);
                        
                        // A write failure is thrown to the caller as ArchiveException 304, not
                        // reported to the session.
                        throw new ArchiveException(304, msg);
                    }
                    break;
                    
                case SESSION_MODE_RECV_DIR:			// Get directory listing and store for later.
                    // The directory listing chunk itself goes to the session, where the other
                    // paths pass ConnectionContext.h.
                    this.session.OnTransferData(1,bytesDone,bufArray);
                    break;
                    
                case 4:
                case 5:
                case 6:
                    // The state value, 4, 5 or 6, is passed on as the parse mode.
                    HandleListData(bufArray, state);
                    break;

                // Data received in send mode or an unknown state is dropped, though bytesDone has
                // already counted it.
                case SESSION_MODE_SEND_START :
                default :
                    break;
            }
        }
        
        public override void OnError(int i, string s)
        {
            // The "[DI] " prefix marks messages that come from the data connection.
            session.OnError(i,"[DI] "+s);
        }
        
        public override void ReportProgress(int i)
        {
            // The session is told first, then the base class handles the progress value.
            session.pU(i);
            base.ReportProgress(i);
        }
        
        public override void Tb(string msg)
        {
            session.Tb("[DI] "+msg);
        }

    }
}
