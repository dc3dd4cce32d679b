using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// A connection that does its work on a thread of its own (an FTP data connection): s(true,..)
	/// starts the thread, which connects (or takes the socket given with qT), raises the Connected
	/// event (OnConnectResult), negotiates TLS when asked with pA, then reads and hands data on
	/// while delivery is on until the connection ends, and raises the Disconnected event
	/// (OnConnectionLost). K(true) listens for the peer to connect instead (on the local port, or
	/// one of the PortRange); each connection accepted is offered to HandleConnection while
	/// IsNotPaused. IsBusy is true while a connection or handshake is under way, IsIdle once the
	/// thread and the listener are gone. Linger, MaxLineLength and MaxTransferRate shape the socket
	/// and the data; ReportProgress is told of every block moved.
	/// </summary>
	internal abstract class StreamHandlerBase : ConnectionBase
	{
		private readonly object workerLock = new object();
		private Thread worker;
		private Thread acceptor;
		private Socket listener;
		private volatile bool stopRequested;
		private volatile bool pendingTls;
		private string portRange = "";
		private int portRangeLastPort;
		private bool linger = true;
		private int lingerTime;
		private long maxTransferRate;
		private long rateStart;
		private long rateBytes;

		protected StreamHandlerBase(object context) : base(null, context)
		{
		}

		/// <summary>Whether TLS resumes the session of the host given with J.</summary>
		public void pu(bool reuse)
		{
			tlsReuse = reuse;
		}

		/// <summary>The host whose TLS session is to be reused.</summary>
		public void J(string host)
		{
			tlsReuseHost = host ?? "";
		}

		/// <summary>Whether TLS is shut down (close_notify) when the connection closes.</summary>
		public void W(bool value)
		{
			shutdownTlsOnClose = value;
		}

		/// <summary>Asks for TLS once the current Connected event returns.</summary>
		public void pA(int mode)
		{
			pendingTls = true;
		}

		public string GetPortRange()
		{
			return portRange;
		}

		/// <summary>The local ports to listen on, "first-last".</summary>
		public void SetPortRange(string range)
		{
			portRange = range ?? "";
		}

		public int GetPortRangeLastPort()
		{
			return portRangeLastPort;
		}

		public void SetPortRangeLastPort(int port)
		{
			portRangeLastPort = port;
		}

		public bool GetLinger()
		{
			return linger;
		}

		public void SetLinger(bool value)
		{
			linger = value;
		}

		public int GetLingerTime()
		{
			return lingerTime;
		}

		public void SetLingerTime(int seconds)
		{
			lingerTime = seconds;
		}

		public int GetMaxLineLength()
		{
			return maxLineLength;
		}

		/// <summary>The longest line handed on; a longer one is handed on in pieces of this size.</summary>
		public void SetMaxLineLength(int length)
		{
			maxLineLength = length;
		}

		public long GetMaxTransferRate()
		{
			return maxTransferRate;
		}

		/// <summary>Bytes per second the connection may move at most (0 for no limit).</summary>
		public void SetMaxTransferRate(long rate)
		{
			maxTransferRate = rate;
		}

		protected override void ConfigureSocket(Socket connection)
		{
			base.ConfigureSocket(connection);
			connection.LingerState = new LingerOption(linger && lingerTime > 0, lingerTime);
		}

		protected override void OnBytesMoved(int count)
		{
			if (maxTransferRate > 0)
			{
				long now = Environment.TickCount64;
				if (now - rateStart > 1000)
				{
					rateStart = now;
					rateBytes = 0;
				}
				rateBytes += count;
				long due = rateStart + rateBytes * 1000 / maxTransferRate;
				if (due > now)
				{
					Thread.Sleep((int)Math.Min(due - now, 1000));
				}
			}
			ReportProgress(count);
		}

		/// <summary>Told of every block moved; the idle time starts again.</summary>
		public virtual void ReportProgress(int count)
		{
			pU(count);
		}

		/// <summary>Called with an error met by the connection's thread; it is kept.</summary>
		public virtual void ReportError(Exception error)
		{
			wT(error);
		}

		/// <summary>Whether a connection that comes in may be taken.</summary>
		protected internal virtual bool IsNotPaused()
		{
			return !IsConnected();
		}

		/// <summary>Takes a connection that came in; false refuses it.</summary>
		protected internal virtual bool HandleConnection(Socket socket)
		{
			K(false);
			qT(socket);
			s(true, false);
			return true;
		}

		/// <summary>Listens (true) or stops listening (false).</summary>
		public virtual void Resume(bool listen)
		{
			K(listen);
		}

		public override int GetLocalPort()
		{
			Socket open = listener;
			return open != null && open.LocalEndPoint is IPEndPoint end ? end.Port : base.GetLocalPort();
		}

		/// <summary>Listens for one peer (true) or stops listening (false).</summary>
		public void K(bool listen)
		{
			if (!listen)
			{
				Socket open = Interlocked.Exchange(ref listener, null);
				if (open != null)
				{
					open.Dispose();
				}
				return;
			}
			if (listener != null)
			{
				return;
			}
			AddressFamily family = IsIPv6() ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
			IPAddress address = localHost.Length > 0 ? IPAddress.Parse(localHost) : family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
			Socket socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				Bind(socket, address);
				socket.Listen(1);
			}
			catch (SocketException e)
			{
				socket.Dispose();
				throw new ArchiveException(e, 303, "Cannot listen for the data connection: " + e.Message);
			}
			listener = socket;
			acceptor = new Thread(Accept) { IsBackground = true, Name = "StreamHandlerBase listener" };
			acceptor.Start();
		}

		private void Bind(Socket socket, IPAddress address)
		{
			int port = base.GetLocalPort();
			string[] range = portRange.Split('-');
			int first, last;
			if (port > 0 || range.Length != 2 || !int.TryParse(range[0].Trim(), out first) || !int.TryParse(range[1].Trim(), out last) || first > last)
			{
				socket.Bind(new IPEndPoint(address, port));
				return;
			}
			int count = last - first + 1;
			int start = portRangeLastPort >= first && portRangeLastPort < last ? portRangeLastPort + 1 - first : 0;
			for (int index = 0; index < count; index++)
			{
				int candidate = first + (start + index) % count;
				try
				{
					socket.Bind(new IPEndPoint(address, candidate));
					portRangeLastPort = candidate;
					return;
				}
				catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
				{
				}
			}
			throw new ArchiveException(303, "No free port in the range " + portRange + ".");
		}

		private void Accept()
		{
			Socket open;
			while ((open = listener) != null)
			{
				Socket incoming;
				try
				{
					incoming = open.Accept();
				}
				catch (Exception)
				{
					return;
				}
				bool taken = false;
				try
				{
					taken = IsNotPaused() && HandleConnection(incoming);
				}
				catch (Exception e)
				{
					Report(() => ReportError(e));
				}
				if (!taken)
				{
					incoming.Dispose();
				}
			}
		}

		/// <summary>Starts the connection's thread (true), or closes the connection (false).</summary>
		public override void s(bool connect, bool wait)
		{
			if (!connect)
			{
				CloseSocket(wait);
				return;
			}
			lock (workerLock)
			{
				if (worker != null && worker.IsAlive)
				{
					return;
				}
				stopRequested = false;
				connecting = true;
				worker = new Thread(Run) { IsBackground = true, Name = "StreamHandlerBase connection" };
				worker.Start();
			}
		}

		private void Run()
		{
			try
			{
				if (IsConnected())
				{
					OnConnectionLog("Remote host connected", 0, "OK", GetRemoteHost() + ":" + Jp());
					FireConnected();
				}
				else
				{
					ka();
				}
				while (pendingTls && IsConnected())
				{
					pendingTls = false;
					connecting = true;
					NegotiateSsl();
				}
				while (IsConnected() && !stopRequested)
				{
					if (Jw() && Deliver())
					{
						continue;
					}
					int read = ReadMore(200);
					if (read > 0 && Jw())
					{
						Deliver();
					}
					else if (read < 0)
					{
						DeliverRest();
						break;
					}
				}
			}
			catch (Exception e)
			{
				ArchiveException error = e as ArchiveException ?? new ArchiveException(e, 303, e.Message);
				Report(() => ReportError(error));
				Report(() => OnError(error.H(), error.L()));
			}
			finally
			{
				connecting = false;
				pendingTls = false;
				CloseSocket(false);
				ArchiveException kept = hpk;
				Report(() => EndConnection(kept == null ? 0 : kept.H(), kept == null ? "OK" : kept.L()));
			}
		}

		/// <summary>Raises an event on the connection's own threads, where an error in the listener has nowhere to go.</summary>
		private void Report(Action raise)
		{
			try
			{
				raise();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>Whether a connection or its TLS handshake is under way.</summary>
		public bool IsBusy()
		{
			return connecting;
		}

		/// <summary>Whether the thread and the listener are gone.</summary>
		public bool IsIdle()
		{
			Thread running = worker;
			return listener == null && (running == null || !running.IsAlive);
		}

		/// <summary>Stops listening and closes the connection; wait joins the connection's thread.</summary>
		public void Shutdown(bool graceful, bool wait)
		{
			K(false);
			stopRequested = true;
			CloseSocket(graceful);
			Thread running = worker;
			if (wait && running != null && running != Thread.CurrentThread)
			{
				running.Join(xl() > 0 ? xl() * TimeoutMultiplier : Timeout.Infinite);
			}
		}

		/// <summary>Ends the transfer: no more listening, and a connection closed without its thread reports it now.</summary>
		public void Finish()
		{
			K(false);
			Thread running = worker;
			if (running == null || !running.IsAlive)
			{
				EndConnection(0, "OK");
			}
		}

		/// <summary>On the connection's thread, processes data; elsewhere only waits, the thread doing the work.</summary>
		internal override void ProcessLoop(int milliseconds)
		{
			if (Thread.CurrentThread == worker)
			{
				base.ProcessLoop(milliseconds);
			}
			else
			{
				Pause(milliseconds);
			}
		}

		public override void Release(bool disposing)
		{
			Shutdown(false, false);
			base.Release(disposing);
		}
	}
}
