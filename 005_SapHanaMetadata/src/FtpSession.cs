/*
 * Runs an FTP or FTPS client session: this class drives the control channel through its AgentBase
 * base, and a TransferSession held in dataSocket carries listings and file contents. Each
 * operation runs through DoAction, which keeps the running action code in actionLock so that only
 * a reset or interrupt can enter while another action is active. Transfers follow one order: set
 * the dataSocket state, call openDataChannel for PASV/EPSV or PORT/EPRT, send the command, then
 * pump events until the state drops back to 0. ReadReply and ProcessReplyCode turn server replies
 * into completion or exceptions. Listing lines go through ParseListLine into AddListEntry. Events
 * raised on a thread other than the one in bqm are queued on dirLock and replayed in ProcessLoop.
 */
using System;
using System.Globalization;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// FTP client session: control channel, data channel and directory parsing.
	/// </summary>
	internal sealed class FtpSession : AgentBase
	{
		/// <summary>
		/// Action codes for DoAction. The running code is stored in actionLock, where 0 means idle;
		/// ActionReset is 0 too, but DoAction returns before storing it, so a nonzero actionLock
		/// always means a real action is in progress.
		/// </summary>
		private const int ActionReset = 0;
		private const int ActionInterrupt = 1;
		private const int ActionLogon = 2;
		private const int ActionLogoff = 3;
		private const int ActionDownload = 4;
		private const int ActionUpload = 5;
		private const int ActionDelete = 6;
		private const int ActionRename = 7;
		private const int ActionListNames = 8;
		private const int ActionListDirectory = 9;
		private const int ActionMakeDirectory = 10;
		private const int ActionRemoveDirectory = 11;
		private const int ActionAppend = 12;
		private const int ActionStoreUnique = 13;
		private const int ActionTypeAscii = 14;
		private const int ActionTypeBinary = 15;
		private const int ActionChangeDirectory = 16;
		private const int ActionCommand = 17;
		private const int ActionSize = 18;
		private const int ActionModifiedTime = 19;
		private const int ActionModeZ = 20;
		private const int ActionModeStream = 21;
		private const int ActionModeZLevel = 22;
		private const int ActionReinitialize = 24;

		/// <summary>
		/// States given to dataSocket.SetState. State 0 means idle, and every transfer loop in
		/// DoAction pumps events until the state returns to 0. ParseListLine also receives
		/// TransferNames or TransferFacts as its mode: Names takes the whole line as the name, and
		/// Facts parses "key=value;" facts.
		/// </summary>
		private const int TransferDownloadEvents = 1;
		private const int TransferUpload = 2;
		private const int TransferDownloadStream = 3;
		private const int TransferNames = 4;
		private const int TransferList = 5;
		private const int TransferFacts = 6;

		/// <summary>
		/// Values compared with GetSslStartMode and passed to dataSocket.pW; doConnect,
		/// openDataChannel and the logon branch of DoAction all branch on them.
		/// </summary>
		private const int SslAutomatic = 0;
		private const int SslImplicit = 1;
		private const int SslExplicit = 2;
		private const int SslNone = 3;

		/// <summary>
		/// Set through SetClearCommandChannel; when true, logon sends CCC and then stops SSL on the
		/// control channel, after PROT has already been sent.
		/// </summary>
		private bool bUseGracefullyShutDownSSL;
		/// <summary>
		/// When true, openDataChannel gives the data channel SslNone, and logon sends PBSZ 0 and
		/// PROT C instead of PROT P.
		/// </summary>
		private bool bDIUseClear;
		/// <summary>
		/// Chooses AUTH SSL over AUTH TLS in doConnect; with AUTH SSL the HOST, logon and PROT
		/// steps of that branch are skipped and run later instead.
		/// </summary>
		private bool bUseImplicitSSL;
		private bool bStopSSLBeforeDisconnecting;
		private bool bDisconnectDIWhenSSLComplete;
		/// <summary>
		/// Data channel. initSocket releases it and builds a new one that shares this object's
		/// SyncRoot, and the timeout setters forward to it.
		/// </summary>
		private TransferSession dataSocket;
		/// <summary>
		/// Nonzero while DoAction runs an action; SetRemoteDirectory and DoAction throw "Busy"
		/// while it is set, except for reset and interrupt requests. It is cleared in DoAction's
		/// final block.
		/// </summary>
		private int actionLock;
		internal int transferType;
		/// <summary>
		/// When true, doConnectFTP skips reply lines that do not start with a digit while waiting
		/// for the answer to USER.
		/// </summary>
		private bool bMultiLine;
		private bool bUsePASV;
		/// <summary>
		/// Only the value 1 has an effect: combined with a non-empty firewallUser it makes
		/// doConnectFTP send a second USER/PASS pair.
		/// </summary>
		private int firewallType;
		/// <summary>
		/// Set at the end of doConnectFTP. ActionLogon clears it before connecting, so it can tell
		/// whether doConnect already logged on in the explicit-TLS branch and avoid logging on
		/// twice.
		/// </summary>
		private bool bLoggedOn;
		private bool bSingleLineCommandResponse;
		/// <summary>
		/// Cleared by every sendCommand and set when a reply has been read. DoAction checks it at
		/// the end to read any reply still outstanding.
		/// </summary>
		private bool bReplyReceived;
		private bool bAppendToLocalFile;
		private bool bUseEPSV;
		private bool bUseEPRT;
		/// <summary>
		/// When true, openDataChannel pumps events after a passive Begin until the data channel
		/// reports connected.
		/// </summary>
		private bool myBlockConnectOnPASV;
		private bool bUseRemoteHostAddressForPassive;
		/// <summary>
		/// Parser used by ParseListLine only when no DirEntryPattern regex matches the line.
		/// </summary>
		private FileInfoParser myDirEntryFormat;
		private RegexWrapper dirParser;
		private FtpEventSink myEvent;
		/// <summary>
		/// Queue for transfer and listing events raised off the owning thread; ProcessLoop
		/// dispatches it and waitForDispatch blocks until it is empty.
		/// </summary>
		private ActionDispatcher dirLock;
		private bool myPreserveFileTime;
		private bool useModeZ;
		private bool bUseMLSD;
		private bool bUseMLST;
		private bool bApplyFileMaskLocally;
		private int localPort;
		private bool bUseProtWhenImplicit = true;
		private bool bReuseSSLSessionInDI = true;
		private bool bReusePISSLSessionInDI = true;
		private string command = "";
		private string currentStartByte = "0";
		/// <summary>
		/// Line prefixes, compared case-insensitively, that ParseListLine drops before any parsing.
		/// </summary>
		private string[] ignoreEntries = new string[0];
		/// <summary>
		/// Three-character reply codes that ProcessReplyCode accepts without throwing; DoAction
		/// empties the list after each action, so a setting applies to one action only.
		/// </summary>
		private string[] ignorableErrors = new string[0];
		private string user = "";
		private string firewallUser = "";
		private string firewallPassword = "";
		private string password = "";
		private string account = "";
		private string remotePath = "";
		private string remoteFile = "";
		private string newPath = "";
		private bool overwriteLocalFile = true;
		private bool bAutoSelectDataIP = true;
		private string activeModePortAddress = "";
		/// <summary>
		/// -1 keeps every listed entry, a positive value caps the number stored in myDirListArray,
		/// and 0 stores none. The OnDirList event fires in all three cases.
		/// </summary>
		private int maxDirEntries = -1;
		private string myFileTimeFormat = "M/d/yyyy hh:mm:ss tt";
		private string activeModeIP = "";
		private string dirEntryPattern = "";
		/// <summary>
		/// Column indexes into the DirEntryPattern regex groups, filled by SetDirEntryPattern; -1
		/// means the field is not read from the match.
		/// </summary>
		private int dirSizeCol = -1;
		private int dirDateCol = -1;
		private int dirNameCol = -1;
		private int dirDirCol = -1;
		private string dirDirValue = "";
		/// <summary>
		/// Unix-style listing: ParseListLine reads group 1 as the type letter ('d' marks a
		/// directory), group 2 as the size, group 3 as the date text and group 4 as the name.
		/// </summary>
		private RegexWrapper unixStyle = new RegexWrapper("([dl\\-])(?:(?:[r\\-][w\\-][xst\\-]){3})\\s+\\d*\\s+(?:\\S+\\s+){0,2}\\S+\\s+(\\d+)\\s+((?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))\\s+(?:(?:\\d\\d\\d\\d\\w?)|(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)))\\s+(.*)", 5);
		/// <summary>
		/// DOS-style listing: group 1 is the date and time, group 2 is either "&lt;DIR&gt;" or the
		/// size, and group 3 is the name.
		/// </summary>
		private RegexWrapper dosStyle = new RegexWrapper("(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?\\s+\\d\\d:\\d\\d(?:AM|PM)?)\\s+(<DIR>|\\d+)\\s+(.*)", 5);
		/// <summary>
		/// Fallback listing style: group 1 is the size, group 2 is the date and group 3 is the
		/// name; entries matched this way are always reported as files.
		/// </summary>
		private RegexWrapper otherStyle = new RegexWrapper("[I-][AC-][R-][T-][E-][M-][U-][N-][P-]-(?:TCP|FTP)\\s+[A]\\s+[^\\s]+\\s+\\d+\\s+(\\d+)\\s+([A-Z][a-z][a-z]\\s?\\d\\d\\s+\\d\\d:\\d\\d)\\s+(.*)", 5);
		private bool bSynchronizeDIEvents = true;
		/// <summary>
		/// Entries collected by AddListEntry; cleared at the start of each listing and by
		/// changeDirectory.
		/// </summary>
		private ObjectList myDirListArray = new ObjectList();
		private bool bCalculatePercentDone = true;
		/// <summary>
		/// Level sent with OPTS MODE Z LEVEL at logon and by ActionModeZLevel, and passed to
		/// dataSocket.ToggleLineSplit.
		/// </summary>
		private int zCompressionLevel = 7;
		private bool checkTotalEntry = true;
		/// <summary>
		/// Continuation lines of the last multi-line reply, each ending in CRLF; the MLST branch of
		/// DoAction reads its entry from here.
		/// </summary>
		private string currentMulti = "";
		private string virtualhost = "";
		/// <summary>
		/// Returned as text by the RawDirListData option.
		/// </summary>
		public byte[] rawDirListData = ConnectionContext.h;

		/// <summary>
		/// Overloaded constructor.
		/// </summary>
		public FtpSession(object instancer, object dispservice) : base(instancer, dispservice)
		{
			installDispService(instancer);

			// Must run after the base constructor: it relies on SyncRoot and creates dataSocket,
			// which later setters dereference without a null check.
			this.initSocket();
		}

		/// <summary>
		/// Installs the dispatch service to handle callbacks.
		/// </summary>
		public override void installDispService(object dispservice)
		{
			// Only an FtpEventSink is kept in myEvent; without one every On* callback and
			// ReportProgress here does nothing, while the base still receives the object.
			if (dispservice is FtpEventSink)
			{
				myEvent = (FtpEventSink)dispservice;
			}
			base.installDispService(dispservice);
		}

		/// <summary>
		/// Initialize queues and companions.
		/// </summary>
		private void initSocket()
		{
			// companions
			dirLock = new ActionDispatcher(this, SyncRoot);

			// clear old
			if (dataSocket != null)
			{
				// A reinitialization releases the previous data channel before replacing it;
				// dirLock is replaced on every call as well.
				dataSocket.Release(true);
				dataSocket = null;
			}

			// create new
			dataSocket = new TransferSession(this, SyncRoot);

			qc(21);
			ConnectMode = ConnectionContext.DefaultMode;
			// set asynchronous mode
			SetAsynchronous(true);

			// Reset all non transient variables
			this.actionLock = 0;
			// These connection flags are reset here rather than in initFTP, so ResetToDefaults
			// restores them together with the FTP settings.
			transferType = 0;
			bUsePASV = false;
			overwriteLocalFile = true;
			bUseImplicitSSL = false;
			bUseProtWhenImplicit = true;
			bUseEPSV = bUseEPRT = false;
			myBlockConnectOnPASV = false;
			bAutoSelectDataIP = true;
			bUseRemoteHostAddressForPassive = false;
			bLoggedOn = false;
			bSingleLineCommandResponse = false;
			// SetRemoteHost("") also runs parseURL, which returns false for an empty string and so
			// changes nothing else.
			initFTP();
			SetRemoteHost("");
		}

		/// <summary>
		/// Shuts down the socket.
		/// </summary>
		public override void Release(bool fromfinal)
		{
			if (dataSocket != null)
			{
				// The data channel is disposed before the base releases the control channel.
				dataSocket.Dispose();
			}

			base.Release(fromfinal);
		}

		/// <summary>
		/// Converts URLEncoded parameter to ASCII.
		/// </summary>
		/// <param name="param">parameter to convert.</param>
		/// <returns>regular ASCII string</returns>
		// Function returns unescaped characters.  Ie %20 => space
		private string URLDecode(string param)
		{
			// Null or empty input returns "" without building a buffer; otherwise
			// TextBuffer.UrlDecode does the unescaping.
			if (StringUtil2.IsNullOrEmpty(param))
				return ("");

			TextBuffer url = new TextBuffer();
			url.Append(param);
			url.UrlDecode();
			return (url.GetText());
		}

		// Function will accept a ftp:// or ftps:// URL and parse it into its various parts
		private bool parseURL(string url)
		{
			bool bSSL = false;
			bool bBracketed = false;
			string urlUN = "";
			string urlPW = "";
			string szHost = "";
			int nPort = 21;
			string szPaths = "";
			string szFile = "";
			string szMode = "";
			int val = 0;
			int val2 = 0;

			try
			{
				url = url.Trim();

				// The scheme is matched case-sensitively; any other text, such as a bare host
				// name, returns false, and SetRemoteHost keeps that text as given.
				if (url.StartsWith("ftp://", StringComparison.Ordinal))
				{
					url = StringUtil2.SliceFrom(url, "ftp://".Length);
					nPort = 21;
				}
				else if (url.StartsWith("ftps://", StringComparison.Ordinal))
				{
					url = StringUtil2.SliceFrom(url, "ftps://".Length);
					bSSL = true;
					nPort = 990;
				}
				else return (false);

				if (url.Contains("@"))
				{
					val = url.IndexOf("@", StringComparison.Ordinal);
					string UP = StringUtil2.Slice(url, 0, val);
					url = StringUtil2.SliceFrom(url, val + 1).Trim();
					string[] sa1;
					sa1 = StringUtil2.Split(UP, ":");
					if ((sa1.Length != 2) && (sa1.Length != 1)) return (false);
					urlUN = sa1[0];
					urlPW = sa1.Length > 1 ? sa1[1] : "";
				}

				// The host and port end at the first '/'; url keeps the rest including that slash,
				// or becomes "" when there is no path.
				val = url.IndexOf("/", StringComparison.Ordinal);
				if (val < 0) val = url.Length;
				string HP = StringUtil2.Slice(url, 0, val);
				url = StringUtil2.SliceFrom(url, val);

				// A port is cut off only when the last ':' follows the last ']', so a bracketed
				// IPv6 literal keeps its colons. Example: "[::1]:2121" gives port 2121 and host
				// "::1", while "[::1]" alone keeps the default port. A non-numeric port throws in
				// int.Parse and the URL is rejected.
				val = HP.LastIndexOf(":", StringComparison.Ordinal);
				val2 = HP.LastIndexOf("]", StringComparison.Ordinal);
				if ((val > 0) && (val > val2))
				{
					string szPort = StringUtil2.SliceFrom(HP, val + 1);
					HP = StringUtil2.Slice(HP, 0, val);
					nPort = int.Parse(szPort);
				}
				HP = HP.Trim();
				if ((HP.StartsWith("[", StringComparison.Ordinal)) && (HP.EndsWith("]", StringComparison.Ordinal)))
				{
					szHost = StringUtil2.Slice(HP, 1, HP.Length - 1);
					bBracketed = true;
				}
				else
				{
					szHost = HP;
				}

				// A trailing ";type=x" suffix is accepted only in exactly that form; anything else
				// after ';' rejects the URL. Text after a '+' is dropped and the rest is
				// lowercased, so ";type=I" becomes "i".
				if (url.Contains(";"))
				{
					val = url.LastIndexOf(";", StringComparison.Ordinal);
					szMode = StringUtil2.SliceFrom(url, val + 1).Trim();
					url = StringUtil2.Slice(url, 0, val).Trim();

					if (szMode.StartsWith("type", StringComparison.Ordinal))
					{
						szMode = StringUtil2.SliceFrom(szMode, 4).Trim();
					}

					else
					{
						return false;
					}

					if (szMode.StartsWith("=", StringComparison.Ordinal))
					{
						szMode = StringUtil2.SliceFrom(szMode, 1).Trim();
					}
					else
					{
						return false;
					}

					val = szMode.IndexOf("+", StringComparison.Ordinal);
					if (val >= 0)
					{
						szMode = StringUtil2.Slice(szMode, 0, val);
					}

					szMode = szMode.ToLower(CultureInfo.InvariantCulture);
				}

				// Splits the path at its last slash. "/dir/sub/f.txt" gives "/dir/sub" and
				// "f.txt", and "/f.txt" gives "/" and "f.txt". An empty url gives -1 and leaves
				// both empty.
				val = url.LastIndexOf("/", StringComparison.Ordinal);
				if (val == 0)
				{
					szPaths = "/";
					szFile = StringUtil2.SliceFrom(url, 1);
				}
				else if (val > 0)
				{
					szPaths = StringUtil2.Slice(url, 0, val);
					szFile = StringUtil2.SliceFrom(url, val + 1);
				}
			}
			catch (Exception)
			{
				return (false);
			}

			// Brackets switch on IPv6. User name and password are applied only when they decode to
			// non-empty text, so earlier credentials survive a URL without them.
			// base.SetRemoteHost is used so this parser does not call itself again.
			// SetRemoteDirectory throws while an action runs and sends CWD when connected.
			SetUseIPv6(bBracketed);
			SetUseSsl(bSSL);
			if (!StringUtil2.IsNullOrEmpty(URLDecode(urlUN)))
				SetUserName(URLDecode(urlUN));
			if (!StringUtil2.IsNullOrEmpty(URLDecode(urlPW)))
				SetPassword(URLDecode(urlPW));
			base.SetRemoteHost(URLDecode(szHost));
			qc(nPort);
			SetRemoteDirectory(URLDecode(szPaths));
			SetRemoteFile(URLDecode(szFile));
			if (szMode.Equals("i")) SetTransferType(2);
			return (true);
		}

		/// <summary>
		/// Sets the RemoteHost property.
		/// </summary>
		public override void SetRemoteHost(string setting)
		{
			base.SetRemoteHost(setting);
			parseURL(setting);
		}

		/// <summary>
		/// Sends CCC after logon and shuts SSL down on the command channel.
		/// </summary>
		public void SetClearCommandChannel(bool value)
		{
			// Turning the option off only clears the flag; the ApplySetting call is made only when
			// it is switched on.
			bUseGracefullyShutDownSSL = value;

			if (value)
				ApplySetting("GracefullyShutDownSSL=true");
		}

		/// <summary>
		/// Returns the clear command channel setting.
		/// </summary>
		public bool IsClearCommandChannel()
		{
			return bUseGracefullyShutDownSSL;
		}

		/// <summary>
		/// Keeps the data channel unencrypted.
		/// </summary>
		public void SetClearDataChannel(bool value)
		{
			bDIUseClear = value;
		}

		/// <summary>
		/// Returns the value of UseClearDataChannel.
		/// </summary>
		public bool IsClearDataChannel()
		{
			return bDIUseClear;
		}

		/// <summary>
		/// Sets whether AUTH SSL is sent instead of AUTH TLS.
		/// </summary>
		public void SetImplicitSsl(bool value)
		{
			bUseImplicitSSL = value;
		}

		/// <summary>
		/// Returns whether AUTH SSL is sent instead of AUTH TLS.
		/// </summary>
		public bool IsImplicitSsl()
		{
			return bUseImplicitSSL;
		}

		/// <summary>
		/// Returns the bDisconnectDIWhenSSLComplete value.
		/// </summary>
		public bool IsDisconnectWhenSslComplete()
		{
			return this.bDisconnectDIWhenSSLComplete;
		}

		/// <summary>
		/// Sets the bDisconnectDIWhenSSLComplete value.
		/// </summary>
		public void SetDisconnectWhenSslComplete(bool value)
		{
			this.bDisconnectDIWhenSSLComplete = value;
		}

		/// <summary>
		/// Returns the bReuseSSLSessionInDI value.
		/// </summary>
		public bool IsReuseSslSession()
		{
			return this.bReuseSSLSessionInDI;
		}

		/// <summary>
		/// Sets the bReuseSSLSessionInDI value.
		/// </summary>
		public void SetReuseSslSession(bool value)
		{
			this.bReuseSSLSessionInDI = value;
		}

		/// <summary>
		/// Returns the bReusePISSLSessionInDI value.
		/// </summary>
		public bool IsReusePiSslSession()
		{
			return bReusePISSLSessionInDI;
		}

		/// <summary>
		/// Sets the bReusePISSLSessionInDI value.
		/// </summary>
		public void SetReusePiSslSession(bool value)
		{
			bReusePISSLSessionInDI = value;
		}

		/// <summary>
		/// Requests the session to be reinitialized.
		/// </summary>
		public override void ResetToDefaults()
		{
			// ActionReinitialize throws "Busy" while connected; otherwise it reruns initSocket,
			// which rebuilds the data channel and restores every default.
			this.DoAction(ActionReinitialize);
		}

		/// <summary>
		/// Stops the current action.
		/// </summary>
		public override void StopSession()
		{
			// DoAction(ActionReset) does anything only while an action is running: it resets the
			// base and shuts down the data channel.
			ResetAction();
		}

		/// <summary>
		/// Connects to the FTP server.
		/// </summary>
		public override void Connect()
		{
			// Does nothing when already connected. doConnect reads the greeting and negotiates
			// SSL, and in explicit TLS mode it also logs on.
			if (!IsConnected())
			{
				this.ReportProgress(2, "Connecting to FTP server at " + GetRemoteHost() + ":" + Jp() + ".");
				SetConnecting(true);
				doConnect();
			}
		}

		/// <summary>
		/// Reads or writes a named configuration setting.
		/// </summary>
		protected internal override string GetOrSetOption(ArgumentReader args)
		{
			// Each branch returns the current value as text on a get; on a set it stores the value
			// and falls through to the final return of "". Names handled by no branch go to the
			// base class.
			if (args.Matches("BlockConnectOnPASV") || args.Matches("ConnectDIFirst"))
			{
				if (args.IsGet())
					return getBlockConnectOnPASV().ToString() ?? "";
				setBlockConnectOnPASV(args.GetBool());
			}
			else if (args.Matches("MultilineBanner"))
			{
				if (args.IsGet())
					return bMultiLine.ToString() ?? "";
				bMultiLine = args.GetBool();
			}
			else if (args.Matches("FTPProxyType"))
			{
				if (args.IsGet())
					return firewallType.ToString();
				firewallType = args.GetInt();
			}
			else if (args.Matches("FTPProxyUser"))
			{
				if (args.IsGet())
					return firewallUser;
				firewallUser = args.GetRawString();
			}
			else if (args.Matches("FTPProxyPassword"))
			{
				if (args.IsGet())
					return firewallPassword;
				firewallPassword = args.GetRawString();
			}
			else if (args.Matches("PortRange"))
			{
				if (args.IsGet())
					return dataSocket.GetPortRange() ?? "";
				dataSocket.SetPortRange(args.GetRawString());
			}
			else if (args.Matches("PortRangeLastPort"))
			{
				if (args.IsGet())
					return dataSocket.GetPortRangeLastPort().ToString();
				dataSocket.SetPortRangeLastPort(args.GetInt());
			}
			else if (args.Matches("UseRemoteHostAddressForPassive"))
			{
				if (args.IsGet())
					return bUseRemoteHostAddressForPassive.ToString() ?? "";
				bUseRemoteHostAddressForPassive = args.GetBool();
			}
			else if (args.Matches("ActiveModePORTAddress"))
			{
				if (args.IsGet())
					return activeModePortAddress ?? "";
				activeModePortAddress = args.GetString();
			}
			else if (args.Matches("MaxDirEntries"))
			{
				if (args.IsGet())
					return maxDirEntries.ToString();
				maxDirEntries = args.GetInt();
			}
			else if (args.Matches("UseClearChannel") || args.Matches("UseClearCommandChannel"))
			{
				if (args.IsGet())
					return IsClearCommandChannel().ToString() ?? "";
				SetClearCommandChannel(args.GetBool());
			}
			else if (args.Matches("UseClearDataChannel"))
			{
				if (args.IsGet())
					return IsClearDataChannel().ToString() ?? "";
				SetClearDataChannel(args.GetBool());
			}
			else if (args.Matches("IgnorableErrors"))
			{
				if (args.IsGet())
					return StringUtil2.Join(ignorableErrors, ",");
				ignorableErrors = StringUtil2.Split(args.GetString(), ",");
			}
			else if (args.Matches("IgnoreDISSLHandshakeErrors"))
			{
				// A get always answers "False", and a set is accepted but stores nothing.
				if (args.IsGet())
					return (false).ToString() ?? "";
			}
			else if (args.Matches("StopSSLBeforeDisconnecting"))
			{
				if (args.IsGet())
					return bStopSSLBeforeDisconnecting.ToString() ?? "";
				bStopSSLBeforeDisconnecting = args.GetBool();
			}
			else if (args.Matches(""))
			{
				if (args.IsGet())
					return IsImplicitSsl().ToString() ?? "";
				SetImplicitSsl(args.GetBool());
			}
			else if (args.Matches("DisconnectDIWhenSSLComplete"))
			{
				if (args.IsGet())
					return IsDisconnectWhenSslComplete().ToString() ?? "";
				SetDisconnectWhenSslComplete(args.GetBool());
			}
			else if (args.Matches("ReuseSSLSessionInDI"))
			{
				if (args.IsGet())
					return IsReuseSslSession().ToString() ?? "";
				SetReuseSslSession(args.GetBool());
			}
			else if (args.Matches("ReusePISSLSessionInDI"))
			{
				if (args.IsGet())
					return IsReusePiSslSession().ToString() ?? "";
				SetReusePiSslSession(args.GetBool());
			}
			else if (args.Matches("UseProtWhenImplicit"))
			{
				if (args.IsGet())
					return bUseProtWhenImplicit.ToString() ?? "";
				bUseProtWhenImplicit = args.GetBool();
			}
			else if (args.Matches("UseEPSV"))
			{
				if (args.IsGet())
					return bUseEPSV.ToString() ?? "";
				bUseEPSV = args.GetBool();
			}
			else if (args.Matches("UseEPRT"))
			{
				if (args.IsGet())
					return bUseEPRT.ToString() ?? "";
				bUseEPRT = args.GetBool();
			}
			else if (args.Matches("SingleLineCommandResponse"))
			{
				if (args.IsGet())
					return bSingleLineCommandResponse.ToString() ?? "";
				bSingleLineCommandResponse = args.GetBool();
			}
			else if (args.Matches("DirEntryFormat"))
			{
				if (args.IsGet())
				{
					if (myDirEntryFormat == null)
						return "";
					return myDirEntryFormat.GetSource();
				}
				// The format text is kept in the FileInfoParser and read back through GetSource;
				// ParseListLine uses it only when no DirEntryPattern regex matched.
				myDirEntryFormat = new FileInfoParser(args.GetString());
			}
			else if (args.Matches("DirEntryPattern"))
			{
				if (args.IsGet())
					return GetDirEntryPatternText();
				SetDirEntryPattern(args.GetString());
			}
			else if (args.Matches("IgnoreEntries"))
			{
				if (args.IsGet())
					return StringUtil2.Join(ignoreEntries, ",");
				// Entries are matched as case-insensitive line prefixes in ParseListLine.
				ignoreEntries = StringUtil2.Tokenize(args.GetString(), ",", true, false);
			}
			else if (args.Matches("CheckTotalEntry"))
			{
				if (args.IsGet())
				{
					if (!checkTotalEntry)
						return "False";
					return "True";
				}
				checkTotalEntry = args.GetBool();
			}
			else if (args.Matches("SynchronizeDIEvents"))
			{
				if (args.IsGet())
					return bSynchronizeDIEvents.ToString() ?? "";
				bSynchronizeDIEvents = args.GetBool();
			}
			else if (args.Matches("CalculatePercentDone"))
			{
				if (args.IsGet())
					return IsCalculatePercentDone().ToString() ?? "";
				SetCalculatePercentDone(args.GetBool());
			}
			else if (args.Matches("PreserveFileTime"))
			{
				if (args.IsGet())
					return IsPreserveFileTime().ToString() ?? "";
				SetPreserveFileTime(args.GetBool());
			}
			else if (args.Matches("FileTimeFormat"))
			{
				if (args.IsGet())
					return myFileTimeFormat;
				myFileTimeFormat = args.GetString();
			}
			else if (args.Matches("UseModeZ"))
			{
				if (args.IsGet())
					return IsModeZ().ToString() ?? "";
				SetModeZ(args.GetBool());
			}
			else if (args.Matches("ModeZCompressionLevel"))
			{
				if (args.IsGet())
					return GetModeZLevel().ToString();
				SetModeZLevel(args.GetInt());
			}
			else if (args.Matches("DILinger"))
			{
				if (args.IsGet())
					return dataSocket.GetLinger().ToString() ?? "";
				dataSocket.SetLinger(args.GetBool());
			}
			else if (args.Matches("DILingerTime"))
			{
				if (args.IsGet())
					return dataSocket.GetLingerTime().ToString();
				dataSocket.SetLingerTime(args.GetInt());
			}
			else if (args.Matches("DIMaxLineLength"))
			{
				if (args.IsGet())
					return dataSocket.GetMaxLineLength().ToString();
				dataSocket.SetMaxLineLength(args.GetInt());
			}
			else if (args.Matches("RealTimeUpload"))
			{
				if (args.IsGet())
					return dataSocket.GetFollow().ToString() ?? "";
				dataSocket.SetFollow(args.GetBool());
			}
			else if (args.Matches("RealTimeUploadAgeLimit"))
			{
				if (args.IsGet())
					return dataSocket.GetReadMode().ToString();
				dataSocket.SetReadMode(args.GetInt());
			}
			else if (args.Matches("MaxTransferRate"))
			{
				if (args.IsGet())
					return dataSocket.GetMaxTransferRate().ToString();
				dataSocket.SetMaxTransferRate(args.GetLong());
			}
			else if (args.Matches("AppendToLocalFile"))
			{
				if (args.IsGet())
				{
					if (!bAppendToLocalFile)
						return "False";

					return "True";
				}
				bAppendToLocalFile = args.GetBool();
			}
			else if (args.Matches("UseMLSD"))
			{
				if (args.IsGet())
				{
					if (!bUseMLSD)
						return "False";

					return "True";
				}
				bUseMLSD = args.GetBool();
			}
			else if (args.Matches("UseMLST"))
			{
				if (args.IsGet())
				{
					if (!bUseMLST)
						return "False";

					return "True";
				}
				bUseMLST = args.GetBool();
			}
			else if (args.Matches("ActiveModeIP"))
			{
				if (args.IsGet())
					return activeModeIP ?? "";
				activeModeIP = args.GetString();
			}
			else if (args.Matches("DILocalPort"))
			{
				if (args.IsGet())
					return localPort.ToString();
				localPort = args.GetInt();
			}
			else if (args.Matches("VirtualHostName"))
			{
				if (args.IsGet())
					return virtualhost;
				virtualhost = args.GetString();
			}
			else if (args.Matches("AutoSelectDataIP"))
			{
				if (args.IsGet())
				{
					if (!bAutoSelectDataIP)
						return "False";

					return "True";
				}
				bAutoSelectDataIP = args.GetBool();
			}
			else
			{
				// Only a get is answered for RawDirListData; a set with that name is passed on to
				// the base class.
				if (args.Matches("RawDirListData") && args.IsGet())
					return StringUtil2.BytesToString(rawDirListData);
				if (args.Matches("ApplyFileMaskLocally"))
				{
					if (args.IsGet())
					{
						if (!bApplyFileMaskLocally)
							return "False";

						return "True";
					}
					bApplyFileMaskLocally = args.GetBool();
				}
				else
				{
					return base.GetOrSetOption(args);
				}
			}

			// Every set, and every get that none of the branches answered, ends here with an empty
			// string.
			return "";
		}

		/// <summary>
		/// Sets the local file; a local file replaces any upload stream.
		/// </summary>
		public override void ResetLocalFile(string path)
		{
			base.ResetLocalFile(path);
			// Once M is non-empty after the base call, cfh is dropped, so an upload in DoAction
			// reads from the FileHandle built from M instead.
			if (M.Length != 0)
				cfh = null;
		}

		/// <summary>
		/// Property implementation.
		/// </summary>
		public bool IsCalculatePercentDone()
		{
			return bCalculatePercentDone;
		}

		/// <summary>
		/// Property implementation.
		/// </summary>
		public void SetCalculatePercentDone(bool on)
		{
			bCalculatePercentDone = on;
		}

		/// <summary>
		/// Preserve file time.
		/// </summary>
		public bool IsPreserveFileTime()
		{
			return myPreserveFileTime;
		}

		/// <summary>
		/// Preserve file time.
		/// </summary>
		public void SetPreserveFileTime(bool on)
		{
			myPreserveFileTime = on;
		}

		/// <summary>
		/// Determines whether a passive connect blocks until the data channel is connected.
		/// </summary>
		private bool getBlockConnectOnPASV()
		{
			return myBlockConnectOnPASV;
		}

		/// <summary>
		/// Sets whether a passive connect blocks until the data channel is connected.
		/// </summary>
		private void setBlockConnectOnPASV(bool block)
		{
			myBlockConnectOnPASV = block;
		}

		/// <summary>
		/// Sets the send timeout on both channels.
		/// </summary>
		public override void SetSendTimeout(int value)
		{
			// Both channels are updated under SyncRoot, the lock DoAction holds while it sends
			// commands; only this setter checks dataSocket for null.
			lock (SyncRoot)
			{
				if (dataSocket != null)
				{
					dataSocket.SetSendTimeout(value);
				}
				base.SetSendTimeout(value);
			}
		}

		/// <summary>
		/// Sets the receive timeout on both channels.
		/// </summary>
		public override void SetReceiveTimeout(int value)
		{
			lock (SyncRoot)
			{
				base.SetReceiveTimeout(value);
				dataSocket.SetReceiveTimeout(value);
			}
		}

		/// <summary>
		/// Sets the retry interval on both channels.
		/// </summary>
		public override void SetRetryInterval(int value)
		{
			lock (SyncRoot)
			{
				base.SetRetryInterval(value);
				dataSocket.SetRetryInterval(value);
			}
		}

		/// <summary>
		/// Initializes the FTP settings.
		/// </summary>
		private void initFTP()
		{
			// Reset instance variables
			user = password = account = M = remotePath = remoteFile = "";
			// Resets credentials, reply tracking and listing settings; the connection-mode flags
			// are reset by initSocket, which calls this.
			bCalculatePercentDone = true;
			myPreserveFileTime = false;
			bUseGracefullyShutDownSSL = false;
			bDIUseClear = false;
			bStopSSLBeforeDisconnecting = false;
			bDisconnectDIWhenSSLComplete = false;
			bReuseSSLSessionInDI = true;
			bReusePISSLSessionInDI = true;
			command = "";
			currentStartByte = "0";
			ignoreEntries = new string[0];
			ignorableErrors = new string[0];
			bMultiLine = false;
			firewallUser = "";
			firewallPassword = "";
			firewallType = 0;
			newPath = "";
			bReplyReceived = false;
			bAppendToLocalFile = false;
			activeModePortAddress = "";
			maxDirEntries = -1;
			myFileTimeFormat = "M/d/yyyy hh:mm:ss tt";
			activeModeIP = "";

			// Directory parsing
			myDirEntryFormat = null;
			dirParser = null;
			dirEntryPattern = "";
			dirSizeCol = -1;
			dirDateCol = -1;
			dirNameCol = -1;
			dirDirCol = -1;
			dirDirValue = "";
			unixStyle = new RegexWrapper("([dl\\-])(?:(?:[r\\-][w\\-][xst\\-]){3})\\s+\\d*\\s+(?:\\S+\\s+){0,2}\\S+\\s+(\\d+)\\s+((?:(?:[ \\d]\\d\\s+[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff])|(?:[A-Z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff][a-z\\u00C0-\\u00ff]\\s+[ \\d]\\d)|(?:\\d?\\d\\w\\s+[ \\d]\\d\\w))\\s+(?:(?:\\d\\d\\d\\d\\w?)|(?:\\d{1,2}:\\d\\d(?:\\s+(?:AM|PM))?)))\\s+(.*)", 5);
			dosStyle = new RegexWrapper("(\\d\\d-\\d\\d-\\d\\d(?:\\d\\d)?\\s+\\d\\d:\\d\\d(?:AM|PM)?)\\s+(<DIR>|\\d+)\\s+(.*)", 5);
			otherStyle = new RegexWrapper("[I-][AC-][R-][T-][E-][M-][U-][N-][P-]-(?:TCP|FTP)\\s+[A]\\s+[^\\s]+\\s+\\d+\\s+(\\d+)\\s+([A-Z][a-z][a-z]\\s?\\d\\d\\s+\\d\\d:\\d\\d)\\s+(.*)", 5);
			bSynchronizeDIEvents = true;
			myDirListArray = new ObjectList();
			useModeZ = false;
			zCompressionLevel = 7;
			bUseMLSD = false;
			bUseMLST = false;
			checkTotalEntry = true;
			currentMulti = "";
			virtualhost = "";
			localPort = 0;
			bApplyFileMaskLocally = false;
		}

		/// <summary>
		/// Property implementation.
		/// </summary>
		public void SetOverwriteLocalFile(bool overwrite)
		{
			overwriteLocalFile = overwrite;
		}

		/// <summary>
		/// Property implementation.
		/// </summary>
		public string GetDirEntryPatternText()
		{
			return dirEntryPattern;
		}

		/// <summary>
		/// Sets the DirEntryPattern: a column map followed by a regular expression.
		/// </summary>
		/// <param name="pattern"></param>
		public void SetDirEntryPattern(string pattern)
		{
			// Null or empty turns the custom parser off; the old column indexes remain but are
			// only read while dirParser is set.
			if ((pattern == null) || (pattern.Length == 0))
			{
				dirParser = null;
			}
			else
			{
				// Pattern format is "name,size,date,dir[=value]|regex". Example: "4,2,3,1=d|..."
				// gives name group 4, size group 2, date group 3 and type group 1, and that group
				// must equal "d" for a directory. Non-numeric columns throw from Int32.Parse.
				int x = pattern.IndexOf("|", StringComparison.Ordinal);
				// This is a map
				string[] parts = StringUtil2.SplitAll(StringUtil2.Slice(pattern, 0, x), ",", true);
				dirNameCol = Int32.Parse(parts[0]);
				dirSizeCol = Int32.Parse(parts[1]);
				dirDateCol = Int32.Parse(parts[2]);

				string[] parts3 = StringUtil2.SplitAll(parts[3], "=", true);
				dirDirCol = Int32.Parse(parts3[0]);
				dirDirValue = "";

				if (parts3.Length > 1)
					dirDirValue = parts3[1];

				// Make a regexp from the pattern
				dirParser = new RegexWrapper(StringUtil2.SliceFrom(pattern, x + 1), 5);
			}

			// The text is stored even when empty, so GetDirEntryPatternText returns exactly what
			// was set.
			dirEntryPattern = pattern;
		}

		/// <summary>
		/// Sends a command and reads the reply.
		/// </summary>
		private void sendCommand(string cmd)
		{
			sendCommand(cmd, null, false, true);
		}

		/// <summary>
		/// Sends a command and reads the reply.
		/// </summary>
		private void sendCommand(string cmd, string arg)
		{
			sendCommand(cmd, arg, false, true);
		}

		/// <summary>
		/// Sends a command and reads the reply.
		/// </summary>
		private void sendCommand(string cmd, string arg, bool nl)
		{
			sendCommand(cmd, arg, nl, true);
		}

		/// <summary>
		/// Sends a command and optionally reads the reply.
		/// </summary>
		private void sendCommand(string cmd, string arg, bool nl, bool nr)
		{
			// Joins command and argument with a space and appends CRLF. For PASS, the progress log
			// shows one '*' per character instead, e.g. "PASS ***" for a three-character password.
			// nl is passed on as ReadReply's bFirstLine, and nr false sends without reading a
			// reply.
			string c = cmd;
			if ((arg != null) && (arg.Length > 0)) c += " " + arg;
			string m = c;

			if (cmd.Equals("PASS") && arg != null)
			{
				m = cmd + " ";
				for (int i = 0; i < arg.Length; i++) m += "*";
			}

			this.ReportProgress(0, m);

			// Cleared before sending so that, when nr is false or reading fails, DoAction can see
			// at the end that a reply is still owed and read it.
			bReplyReceived = false;

			base.SendLine(c + "\r\n");
			if (nr) ReadReply(nl);
		}

		/// <summary>
		/// Decodes received bytes into text.
		/// </summary>
		/// <param name="buffer">the buffer to parse</param>
		/// <param name="start">start index</param>
		/// <param name="count">number of bytes</param>
		/// <returns>parsed value of the array as string.</returns>
		protected internal override string DecodeBytes(byte[] buffer, int start, int count)
		{
			return (TextEncoding.Decode(buffer, start, count));
		}

		/// <summary>
		/// Reads a complete server reply.
		/// </summary>
		private void ReadReply(bool bFirstLine)
		{
			ReadReply(bFirstLine, true);
		}

		/// <summary>
		/// Reads a complete server reply, collecting multi-line responses.
		/// </summary>
		private void ReadReply(bool bFirstLine, bool fireError)
		{
			// firstLine holds the three-digit code plus a space while a multi-line reply is open;
			// a zero first element means no reply is open. Example: "220-Hello" opens, lines such
			// as " more" or "220-next" are added to currentMulti, and "220 Ready" closes the reply
			// and is evaluated.
			char[] firstLine = new char[5];
			bool bDone = false;
			ArchiveException ftpError = null;

			while (!bDone)
			{
				WaitForLine();
				this.ReportProgress(1, ReplyLine);

				// Blank lines are logged but never evaluated.
				if (ReplyLine.Length == 0)
				{
					continue;
				}
				if (firstLine[0] == 0)
				{
					if ((ReplyLine.Length > 3) && (ReplyLine[3] == '-'))
					{           // multi line response
						firstLine[0] = ReplyLine[0];
						firstLine[1] = ReplyLine[1];
						firstLine[2] = ReplyLine[2];
						firstLine[3] = ' ';
						firstLine[4] = '\0';
						currentMulti = "";
						continue;
					}
					// else single line response, fall thru and Parse here
				}
				else
				{
					if ((firstLine[0] != ReplyLine[0]) ||
						(firstLine[1] != ReplyLine[1]) ||
						(firstLine[2] != ReplyLine[2]) ||
						((ReplyLine[3] != 0) && (firstLine[3] != ReplyLine[3])))
					{
						currentMulti = currentMulti + ReplyLine + "\r\n";
						continue;
					}
					// end of multi-line response
					firstLine[0] = '\0';
				}

				// An error reply ends the loop; its exception is kept and thrown only after
				// bReplyReceived is set, and only when fireError is true.
				try
				{
					bDone = ProcessReplyCode(bFirstLine, fireError);
				}
				catch (ArchiveException ex1)
				{
					ftpError = ex1;
					bDone = true;
				}
			}
			bReplyReceived = true;

			if ((fireError == true) && (ftpError != null))
			{
				throw ftpError;
			}
		}

		/// <summary>
		/// Evaluates the reply code of the last line.
		/// </summary>
		/// <param name="bFirstLine">if true, a preliminary reply completes the read.</param>
		/// <param name="fireError">if true, error replies throw.</param>
		/// <returns>true if the reply is complete.</returns>
		public bool ProcessReplyCode(bool bFirstLine, bool fireError)
		{
			// Only the first character decides. A 1xx reply completes the read only when
			// bFirstLine is true; otherwise ReadReply keeps waiting for the final 2xx–5xx reply of
			// the transfer.
			char c0 = ReplyLine[0];
			switch (c0)
			{
				case '1':
					dataSocket.ClearFinished();
					if (!bFirstLine)
					{
						return false;
					}
					return (true);	// don't bother waiting for confirmation
				case '2':
				case '3':
					return (true);

				// On 4xx or 5xx the data channel is drained and shut down, and its state is forced
				// to 0 when it is not connected, so the wait loops in DoAction stop. A code listed
				// in ignorableErrors, such as "550", suppresses the exception.
				case '4':
				case '5':
					while (dataSocket.IsBusy())
					{
						dataSocket.DoEvents();
					}
					dataSocket.Shutdown(false, false);
					if (!dataSocket.IsConnected())
					{
						dataSocket.SetState(0);
					}
					string ck = StringUtil2.Slice(ReplyLine, 0, 3);
					object[] o = ignorableErrors;
					if (StringUtil2.Contains(o, ck))
					{
						fireError = false;
					}
					if (fireError)
					{
						throw new ArchiveException(141, "FTP protocol error: " + ReplyLine);
					}

					return (true);

				// A reply that does not start with 1 through 5 is unexpected; it throws only when
				// fireError is true.
				default:
					if (fireError)
					{
						throw new ArchiveException(141, "Unexpected server response: " + ReplyLine);
					}
					return true;
			}
		}

		/// <summary>
		/// Sets the user name.
		/// </summary>
		public void SetUserName(string value)
		{
			// Null is stored as "" so later Length checks in doConnectFTP never fail.
			user = value != null ? value : "";
		}

		/// <summary>
		/// Sets the password.
		/// </summary>
		public void SetPassword(string value)
		{
			this.password = value != null ? value : "";
		}

		/// <summary>
		/// Sets the account.
		/// </summary>
		public void SetAccount(string value)
		{
			account = value != null ? value : "";
		}

		/// <summary>
		/// Sets the remote working directory and changes to it when connected.
		/// </summary>
		public void SetRemoteDirectory(string path)
		{
			// Throws while an action is running. When connected it changes directory at once
			// through DoAction; otherwise logon sends CWD later if the path is non-empty.
			if (this.actionLock != 0)
			{
				throw new ArchiveException(143, "Busy performing current action.");
			}
			if (path == null)
			{
				path = "";
			}
			remotePath = path;
			if (IsConnected())
			{
				this.DoAction(ActionChangeDirectory);
			}
		}

		/// <summary>
		/// Sets the remote file.
		/// </summary>
		public void SetRemoteFile(string value)
		{
			remoteFile = value != null ? value : "";
		}

		/// <summary>
		/// Sets passive mode.
		/// </summary>
		public void SetPassiveMode(bool value)
		{
			bUsePASV = value;
		}

		/// <summary>
		/// Sets the transfer type (1 = ASCII, 2 = binary).
		/// </summary>
		public void SetTransferType(int type)
		{
			// When connected, only 1 and 2 send a TYPE command at once; the value is stored in
			// every case and sent again at the next logon.
			if (IsConnected())
			{
				if (type == 1)
				{
					this.DoAction(ActionTypeAscii);
				}
				else if (type == 2)
				{
					this.DoAction(ActionTypeBinary);
				}
			}
			transferType = type;
		}

		/// <summary>
		/// Switches between MODE Z and MODE S.
		/// </summary>
		public void SetModeZ(bool value)
		{
			// When connected, sends MODE Z or MODE S at once; the flag also controls MODE Z at
			// logon and line splitting on the data channel.
			if (IsConnected())
			{
				this.DoAction(value ? ActionModeZ : ActionModeStream);
			}
			useModeZ = value;
		}

		/// <summary>
		/// Returns whether MODE Z is used.
		/// </summary>
		public bool IsModeZ()
		{
			return useModeZ;
		}

		/// <summary>
		/// Sets the MODE Z compression level.
		/// </summary>
		public void SetModeZLevel(int level)
		{
			// The level is stored before the action runs because ActionModeZLevel sends the
			// current field value.
			zCompressionLevel = level;
			if (IsConnected())
			{
				this.DoAction(ActionModeZLevel);
			}
		}

		/// <summary>
		/// Returns the MODE Z compression level.
		/// </summary>
		public int GetModeZLevel()
		{
			return zCompressionLevel;
		}

		/// <summary>
		/// Names the data channel's log file after the host and data port.
		/// </summary>
		private void setDataLogFile(int port, string ipaddr, bool epsv)
		{
			// Acts only when the control channel has a log file. For active mode, port is derived
			// from the address text. EPRT "|1|host|50000|" gives token 3, "50000". PORT
			// "h1,h2,h3,h4,195,80" gives 195*256+80 = 50000. Text that cannot be parsed leaves the
			// data log unchanged.
			if (base.GetLogFile().Length > 0)
			{
				if (!StringUtil2.IsNullOrEmpty(ipaddr))
				{
					if (epsv)
					{
						string[] ipParts = StringUtil2.Tokenize(ipaddr, "|", true, true);
						if (ipParts.Length < 4)
						{
							return;
						}
						try
						{
							port = int.Parse(ipParts[3]);
						}
						catch (FormatException)
						{
							return;
						}
					}
					else
					{
						string[] ipParts = StringUtil2.SplitAll(ipaddr, ",", true);

						if (ipParts.Length < 6)
						{
							return;
						}

						// parse out port number
						try
						{
							for (int i = 0; i < 2; ++i)
							{
								port *= 256;
								port += int.Parse(ipParts[4 + i]);
							}
						}
						catch (FormatException)
						{
							return;
						}
					}
				}

				// The port and a unique suffix go before the extension, e.g. "ftp.log" becomes
				// "ftp_50000_<suffix>.log". A name without a dot after its first character gets
				// them appended instead.
				int pos = base.GetLogFile().LastIndexOf(".", StringComparison.Ordinal);
				if (pos > 0)
				{
					dataSocket.SetLogFile(StringUtil2.Slice(base.GetLogFile(), 0, pos) +
						"_" + port + "_" +
						ArrayUtil.UniqueSuffix() + StringUtil2.SliceFrom(base.GetLogFile(), pos));
					return;
				}
				dataSocket.SetLogFile(base.GetLogFile() + "_" + port + "_" +
					ArrayUtil.UniqueSuffix());
			}
		}

		/// <summary>
		/// Prepares the data channel and opens it in passive or active mode.
		/// </summary>
		private void openDataChannel()
		{
			// Clears any host override, shuts down the previous transfer and pumps until the data
			// channel is idle, so stale input cannot mix into the new transfer.
			dataSocket.SetRemoteHostOverride("");
			dataSocket.Shutdown(false, false);
			while (!dataSocket.IsIdle())
			{
				this.DoEvents();
				dataSocket.ProcessLoop(20);
			}
			dataSocket.ResetInput();
			// The data channel is plain when the control channel has no SSL or when a clear data
			// channel is requested. Otherwise it starts explicit SSL with proxy, certificate and
			// SSL settings copied from the control channel.
			if (this.GetSslStartMode() == SslNone || bDIUseClear)
			{
				dataSocket.pW(SslNone);
			}
			else
			{
				dataSocket.pW(SslExplicit);
				dataSocket.SetProxyType(GetProxyType());
				dataSocket.SetProxyHost(GetProxyHost());
				dataSocket.SetProxyPort(GetProxyPort());
				dataSocket.SetProxyUser(GetProxyUser());
				dataSocket.SetProxyPassword(GetProxyPassword());
				dataSocket.SetProxyAuthScheme(GetProxyAuthScheme());
				dataSocket.SetParent(this);
				dataSocket.ApplySetting("SSLSecurityFlags=" + ApplySetting("SSLSecurityFlags"));
				dataSocket.ApplySetting("SSLAlgorithmList=" + ApplySetting("SSLAlgorithmList"));
				dataSocket.SetCertificate(GetCertificate());
				dataSocket.SetSslContext(base.GetSslContext());
				dataSocket.SetSslCertStore(GetSslCertStore());
				dataSocket.SetSslCertStoreType(GetSslCertStoreType());
				dataSocket.SetSslCertSubject(GetSslCertSubject());
				dataSocket.SetSslCertPassword(this.GetSslCertPassword());
				dataSocket.SetSslProvider(JJ());
				dataSocket.SetSslVersion(GetSslVersion());
			}
			dataSocket.SetIsClient(true);
			dataSocket.po(base.xl());
			// IPv6 forces EPSV and EPRT, since PASV and PORT carry only four address fields.
			bool useEpsv = bUseEPSV;
			bool useEprt = bUseEPRT;
			if (this.IsIPv6())
			{
				useEpsv = useEprt = true;
				dataSocket.SetUseIPv6(true);
			}
			if (!StringUtil2.IsNullOrEmpty(localHost))
			{
				dataSocket.SetLocalHost(GetLocalHost());
			}
			dataSocket.ToggleLineSplit(useModeZ, zCompressionLevel);
			dataSocket.SetLocalPort(localPort);
			dataSocket.SetSendTimeout(GetSendTimeout());
			try
			{
				if (bUsePASV)
				{
					if (useEpsv)
					{
						this.sendCommand("EPSV");
					}
					else
					{
						this.sendCommand("PASV");
					}
					// Only a reply starting with "22" is treated as a passive answer; any other
					// reply is reported through OnError and the action continues without a data
					// connection.
					if (ReplyLine[0] == '2' && ReplyLine[1] == '2')
					{
						// The data channel gets a clone of cgd when one exists; a failed clone is
						// ignored and the previous proxy connection is left in place.
						if (cgd == null)
						{
							dataSocket.SetProxyConnection(null);
						}
						else
						{
							try
							{
								dataSocket.SetProxyConnection((TcpConnection)cgd.Clone());
							}
							catch (Exception)
							{
							}
						}
						// Takes the text inside parentheses. For PASV without them, it starts
						// after the reply code and trims non-digits at both ends, so "227 Entering
						// Passive Mode (a,b,c,d,195,80)." yields the six comma fields.
						int start = ReplyLine.IndexOf("(", StringComparison.Ordinal) + 1;
						int end = ReplyLine.IndexOf(")", start, StringComparison.Ordinal);
						if (!useEpsv)
						{
							if (start == 0)
							{
								start = 4;
							}
							if (end == -1)
							{
								end = ReplyLine.Length;
							}
							while (start < ReplyLine.Length && !char.IsDigit(ReplyLine[start]))
							{
								start++;
							}
							while (end > start && !char.IsDigit(ReplyLine[end - 1]))
							{
								end--;
							}
						}
						string hostPort = StringUtil2.Slice(ReplyLine, start, end);
						int port = 0;
						string host = "";
						if (useEpsv)
						{
							// EPSV text "|||50000|" gives port token 3. An empty token 1 means the
							// server gave no address, so the control host is used; fewer than four
							// tokens or a non-numeric port is a protocol error.
							string[] epsvParts = StringUtil2.Tokenize(hostPort, "|", true, true);
							if (epsvParts.Length < 4)
							{
								throw new ArchiveException(141, "FTP protocol error: invalid server response to EPSV command.");
							}
							if (epsvParts[1].Length > 0)
							{
								host = epsvParts[2];
							}
							else
							{
								host = GetRemoteHost();
							}
							try
							{
								port = int.Parse(epsvParts[3]);
							}
							catch (FormatException ex)
							{
								throw new ArchiveException(141, "FTP protocol error: cannot parse port (" + ArchiveException.Describe(ex) + ").");
							}
						}
						else
						{
							// The PASV port is the fifth field times 256 plus the sixth: 195 and
							// 80 give 50000.
							string[] pasvParts = StringUtil2.SplitAll(hostPort, ",", true);
							if (pasvParts.Length < 6)
							{
								throw new ArchiveException(141, "FTP protocol error: invalid server response to PASV command.");
							}
							try
							{
								for (int i = 0; i < 2; i++)
								{
									port *= 256;
									port += int.Parse(pasvParts[4 + i]);
								}
							}
							catch (FormatException ex)
							{
								throw new ArchiveException(141, "FTP protocol error: cannot parse port (" + ArchiveException.Describe(ex) + ").");
							}
							// With AutoSelectDataIP, getRemoteIP replaces a private server address
							// with the control host; otherwise the flag chooses between the
							// control host and the server's literal address.
							if (bAutoSelectDataIP)
							{
								host = getRemoteIP(GetRemoteHost(), StringUtil2.JoinRange(".", pasvParts, 0, 4));
							}
							else if (bUseRemoteHostAddressForPassive)
							{
								host = GetRemoteHost();
							}
							else
							{
								host = StringUtil2.JoinRange(".", pasvParts, 0, 4);
							}
						}
						if (dataSocket.ye() && IsReusePiSslSession() && host.Equals(Jo()) && !GetRemoteHost().Equals(Jo()))
						{
							dataSocket.SetRemoteHostOverride(GetRemoteHost());
						}
						dataSocket.SetRemoteHost(host);
						dataSocket.qc(port);
						setDataLogFile(port, null, false);
						try
						{
							// If binding to the configured local host fails, the error is reported
							// and the connect is retried with an empty local host; a second
							// failure reaches the outer catch.
							dataSocket.Begin();
						}
						catch (ArchiveException ex2)
						{
							this.OnError(ex2.GetCode(), "Could not open a connection bound to a specific interface, trying INADDR_ANY.");
							dataSocket.SetLocalHost("");
							dataSocket.Begin();
						}
						if (myBlockConnectOnPASV)
						{
							while (!dataSocket.IsConnected())
							{
								this.DoEvents();
							}
						}
					}
					else
					{
						this.OnError(141, "Unexpected server reply.");
					}
				}
				else
				{
					// Active mode: the data channel starts first, so its local port is known
					// before PORT or EPRT is built. A non-empty ActiveModePORTAddress is sent
					// verbatim instead.
					dataSocket.Resume(true);
					string activeAddr = activeModePortAddress;
					if ((activeAddr == null) || (activeAddr.Length == 0))
					{
						int portPort = dataSocket.GetLocalPort();
						string ipString = StringUtil2.IsNullOrEmpty(activeModeIP) ? dataSocket.GetLocalHost() : activeModeIP;
						if (useEprt)
						{
							int protocol = 1;
							if (this.IsIPv6())
							{
								protocol = 2;
								int scope = ipString.IndexOf("%", StringComparison.Ordinal);
								if (scope > -1)
								{
									ipString = StringUtil2.Slice(ipString, 0, scope);
								}
							}
							// EPRT uses protocol 1, or 2 for IPv6, with any "%scope" suffix
							// removed from the address: "|1|host|50000|".
							activeAddr = "|" + protocol + "|" + ipString + "|" + portPort + "|";
						}
						else
						{
							// PORT splits the dotted address into fields and appends the port as
							// high and low bytes: 50000 becomes ",195,80".
							string[] ipParts = StringUtil2.SplitAll(ipString, ".", true);
							activeAddr = StringUtil2.JoinWith(",", ipParts) + "," + portPort / 256 +
								"," + portPort % 256;
						}
					}
					setDataLogFile(0, activeAddr, useEprt);
					if (useEprt)
					{
						this.sendCommand("EPRT", activeAddr);
					}
					else
					{
						this.sendCommand("PORT", activeAddr);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure resets the data state to 0, so DoAction's wait loops cannot hang on
				// it, and rethrows the error as an ArchiveException.
				dataSocket.SetState(0);
				throw new ArchiveException(ex);
			}
		}

		/// <summary>
		/// Runs an action and dispatches queued events on the owning thread.
		/// </summary>
		internal override void ProcessLoop(int action)
		{
			try
			{
				// The queued events are dispatched in a finally block, so they run even when the
				// base loop throws, but only on the thread held in bqm.
				base.ProcessLoop(action);
			}
			finally
			{
				if (ReaderFactory.CurrentThread() == bqm && !dirLock.IsIdle())
				{
					dirLock.Dispatch();
				}
			}
		}

		/// <summary>
		/// Waits until the owning thread has dispatched the queued events.
		/// </summary>
		private void waitForDispatch()
		{
			// Wakes waiters, then polls every 20 ms until the owning thread has emptied dirLock in
			// ProcessLoop. The calling event method therefore returns only after its event was
			// delivered, which keeps events in order.
			lock (SyncRoot)
			{
				ReaderFactory.NotifyAll(SyncRoot);
				while (!dirLock.IsIdle())
				{
					ReaderFactory.Wait(SyncRoot, 20);
				}
				ReaderFactory.NotifyAll(SyncRoot);
			}
		}

		/// <summary>
		/// Returns the remote IP address to use for passive connections.
		/// </summary>
		/// <param name="local">address of the control connection</param>
		/// <param name="remote">address given by the server</param>
		/// <returns></returns>
		private string getRemoteIP(string local, string remote)
		{
			// If the server's PASV address equals the control host it is returned as is. A 10.x,
			// 172.16–31.x or 192.168.x address is replaced by the control host. Any other address
			// is used as given.
			if (local.Equals(remote))
			{
				return local;
			}

			string[] parts = StringUtil2.SplitAll(remote, ".", true);
			int a = StringUtil2.ToInt(parts[0]);
			int b = StringUtil2.ToInt(parts[1]);

			if (a == 10
				|| a == 172 && b > 15 && b < 32
				|| a == 192 && b == 168)
			{
				return local;
			}

			return remote;
		}

		/// <summary>
		/// Resets the failure state.
		/// </summary>
		internal override void OnSslDisabled()
		{
			// Sets SslMode to 3, the same value as SslNone.
			SslMode = 3;
		}

		/// <summary>
		/// Connects to the remote host and negotiates security.
		/// </summary>
		private void doConnect()
		{
			ka();
			bool sentAuth = false;
			bool sentHost = false;
			// Automatic mode on a port other than 21 negotiates SSL before any reply. Automatic on
			// port 21, or explicit mode, reads the greeting, sends AUTH, negotiates, and for AUTH
			// TLS also sends HOST, logs on and sends PBSZ 0 and PROT P unless a clear data channel
			// is requested.
			int sslStartMode = this.GetSslStartMode();
			switch (sslStartMode)
			{
				case SslAutomatic:
				case SslExplicit:
					if (sslStartMode == SslAutomatic && Jp() != 21)
					{
						NegotiateSsl();
						break;
					}
					this.ReadReply(false);
					sentAuth = true;
					this.sendCommand("AUTH", bUseImplicitSSL ? "SSL" : "TLS");
					NegotiateSsl();
					if (!bUseImplicitSSL)
					{
						if (!StringUtil2.IsNullOrEmpty(virtualhost))
						{
							this.sendCommand("HOST", virtualhost);
							sentHost = true;
						}
						doConnectFTP();
						// attempt to auto PROT
						if (!bDIUseClear)
						{
							this.sendCommand("PBSZ 0");
							this.sendCommand("PROT P");
						}
					}
					break;
				case SslImplicit:
					NegotiateSsl();
					break;
				case SslNone:
					break;
			}

			// In implicit and automatic non-21 modes the greeting is read only after SSL is up;
			// with SslNone it is the first reply read.
			if (!sentAuth)
			{
				this.ReadReply(false);
			}
			// HOST is sent at most once per connect, whichever branch ran.
			if (!sentHost && !StringUtil2.IsNullOrEmpty(virtualhost))
			{
				this.sendCommand("HOST", virtualhost);
			}
		}

		/// <summary>
		/// Logs on to the FTP server.
		/// </summary>
		private void doConnectFTP()
		{
			if (user.Length > 0)
			{
				// USER is sent without reading the reply, because that reply decides between a
				// proxy greeting, a multi-line reply and a normal reply. Blank lines, and with
				// MultilineBanner non-digit lines, are skipped.
				sendCommand("USER", user, false, false);
				do
				{
					WaitForLine();
					AdvanceLine(false);
					this.ReportProgress(1, ReplyLine);
				}
				while ((ReplyLine.Length == 0) ||
					(bMultiLine && (!Char.IsDigit(ReplyLine[0]))));
				// A further "220-" greeting gets a second USER: FTPProxyUser if set, otherwise the
				// user name before '@', so "name@host" sends "name".
				if (ReplyLine.StartsWith("220-", StringComparison.Ordinal))
				{
					// another set may be showing up, wait for next line.
					string login = firewallUser;

					if (login.Length == 0)
					{
						int x = user.IndexOf("@", StringComparison.Ordinal);
						if (x > -1)
						{
							login = StringUtil2.Slice(user, 0, x);
						}
						else
						{
							login = user;
						}
					}

					sendCommand("USER", login, false, true);
				}
				else if (ReplyLine[3] == '-')
				{
					this.ReadReply(false);
				}
				else
				{
					// A single-line reply is marked as received before evaluation, so DoAction
					// does not try to read it again; an error code throws here.
					bReplyReceived = true;
					ProcessReplyCode(true, true);
				}
			}
			// PASS is sent when a password is set, and also when the server answered 331, in which
			// case an empty password is sent.
			if (this.password.Length > 0 || ReplyLine.StartsWith("331", StringComparison.Ordinal))
			{
				this.sendCommand("PASS", this.password);
			}
			if (firewallType == 1 && firewallUser.Length > 0)
			{
				// send the user portion
				sendCommand("USER", firewallUser, false, true);

				if (firewallPassword.Length > 0)
				{
					this.sendCommand("PASS", firewallPassword);
				}
			}
			if (account.Length > 0)
			{
				this.sendCommand("ACCT", account);
			}
			// Marks logon as done so ActionLogon does not repeat it after doConnect.
			bLoggedOn = true;
		}

		/// <summary>
		/// Connects to the FTP server, or disconnects when block is false.
		/// </summary>
		public override void ConnectIfNeeded(bool block)
		{
			// true connects the same way Connect does. false disconnects: the base closes the
			// control channel and then the data channel is shut down.
			if (block)
			{
				if (!IsConnected())
				{
					this.ReportProgress(2, "Connecting to FTP server at " + GetRemoteHost() + ":" + Jp() + ".");
					SetConnecting(true);
					doConnect();
					return;
				}
			}
			else
			{
				base.ConnectIfNeeded(block);
				dataSocket.Shutdown(false, false);
			}
		}

		/// <summary>
		/// Resets the current action.
		/// </summary>
		internal override void ResetAction()
		{
			this.DoAction(ActionReset);
		}

		/// <summary>
		/// Changes to the remote working directory.
		/// </summary>
		private void changeDirectory()
		{
			// ".." is sent as CDUP and any other path as CWD; the cached listing is cleared either
			// way, even when the command fails.
			if (remotePath.Equals(".."))
			{
				this.sendCommand("CDUP");
			}
			else
			{
				this.sendCommand("CWD", remotePath);
			}
			myDirListArray.Clear();
		}

		/// <summary>
		/// Performs an FTP action on the control and data channels.
		/// </summary>
		private void DoAction(int action)
		{
			ContentStream uploadSource;
			ContentStream downloadTarget;
			FileHandle localFile;
			bool closeStreams;
			long myStartByte;
			ArchiveException ftpError;

			// With an action running, only interrupt or reset may enter; any other request throws
			// "Busy".
			lock (SyncRoot)
			{
				if (this.actionLock != 0)
				{
					if (action != ActionInterrupt && action != ActionReset)
					{
						throw new ArchiveException(143, "Busy performing current action.");
					}
					bool doInterrupt = action == ActionInterrupt;
					bool abortSent = false;
					// Interrupt sends the fixed byte sequence out of band and then ABOR without
					// reading its reply. If sending fails, the request downgrades to a reset and
					// no abort reply is read.
					if (action == ActionInterrupt)
					{
						try
						{
							byte[] abor = new byte[] { 255, 244, 255, 242 };
							SetOutOfBand(true);
							SendRaw(abor);
							sendCommand("ABOR", null, false, false);
							abortSent = true;
						}
						catch (ArchiveException ex1)
						{
							this.OnError(141, "Failed to send ABOR command: " + ArchiveException.Describe(ex1));
							action = ActionReset;  // don't attempt to abort anymore
						}
					}
					if (action == ActionReset)
					{
						base.ResetAction();
						dataSocket.Shutdown(false, false);
					}
					// Interrupt waits for the running action to clear actionLock. The deadline is
					// timeoutSeconds * TimeoutMultiplier, or 10000 when no timeout is set, and
					// passing it throws "Timeout." with code 201.
					if (doInterrupt)
					{
						ReaderFactory.NotifyAll(SyncRoot);
						DateTimeFormatter deadline = new DateTimeFormatter().WithOffset(timeoutSeconds > 0 ? timeoutSeconds * TimeoutMultiplier : 10000);
						while (this.actionLock != 0)
						{
							if (deadline.Compare(DateTimeFormatter.Now()) < 0)
							{
								throw new ArchiveException(201, "Timeout.");
							}
							ReaderFactory.Wait(SyncRoot, 20);
						}
					}
					if (abortSent)
					{
						this.ReadReply(false);
					}
					return;
				}
				// With no action running, reset and interrupt do nothing.
				if (action == ActionReset || action == ActionInterrupt)
				{
					return;
				}
				if (action == ActionReinitialize)
				{
					if (IsConnected())
					{
						throw new ArchiveException(143, "Busy performing current action.");
					}
					this.initSocket();
					return;
				}
				this.ResetInput();
			}

			// Any other action logs on first through a nested DoAction call, which sets and clears
			// actionLock itself before this action stores its own code.
			if (!IsConnected() && action != ActionLogon && action != ActionLogoff)
			{
				this.DoAction(ActionLogon);
			}
			this.actionLock = action;
			uploadSource = null;
			downloadTarget = null;
			localFile = null;
			// A FileHandle is built only when M is non-empty; otherwise downloads go to
			// downloadStream and uploads to cfh.
			if (M.Length > 0)
			{
				localFile = new FileHandle(M);
			}
			closeStreams = base.kc();
			myStartByte = 0L;
			try
			{
				// currentStartByte is the resume offset, e.g. "1024" resumes at byte 1024.
				// Non-numeric text throws code 202 before any command is sent.
				if (currentStartByte != null && currentStartByte.Length > 0)
				{
					myStartByte = long.Parse(currentStartByte);
				}
			}
			catch (FormatException ex)
			{
				string msg = "Invalid StartByte: " + ArchiveException.Describe(ex);
				throw new ArchiveException(202, msg);
			}
			dataSocket.SetBytesDone(myStartByte);
			ftpError = null;

			try
			{
				lock (SyncRoot)
				{
					switch (action)
					{
						case ActionLogon:
							// bLoggedOn is cleared first, so doConnectFTP runs only if doConnect
							// did not already log on during explicit TLS.
							bLoggedOn = false;
							ConnectIfNeeded(true);
							if (!bLoggedOn)
							{
								doConnectFTP();
							}
							// PROT is sent before CCC, because after CCC the control channel
							// continues without SSL.
							if (bDIUseClear)
							{
								this.sendCommand("PBSZ 0");
								this.sendCommand("PROT C");
							}
							else if (bUseProtWhenImplicit)
							{
								if (this.GetSslStartMode() == SslImplicit || this.GetSslStartMode() == SslAutomatic && Jp() != 21)
								{
									this.sendCommand("PBSZ 0");
									this.sendCommand("PROT P");
								}
							}
							if (bUseGracefullyShutDownSSL)
							{
								this.sendCommand("CCC");
								StopSsl();
							}
							if (transferType == 1)
							{
								this.sendCommand("TYPE", "A");
							}
							else if (transferType == 2)
							{
								this.sendCommand("TYPE", "I");
							}
							if (useModeZ)
							{
								this.sendCommand("MODE", "Z");
								this.sendCommand("OPTS MODE Z LEVEL", zCompressionLevel.ToString());
							}
							if (remotePath.Length != 0)
							{
								changeDirectory();
							}
							break;
						case ActionChangeDirectory:
							changeDirectory();
							break;
						// QUIT is attempted only when connected. Its failure is logged and passed
						// to wT, and the connection is closed in the finally block either way.
						case ActionLogoff:
							if (!IsConnected())
							{
								break;
							}
							try
							{
								try
								{
									this.sendCommand("QUIT");
								}
								catch (ArchiveException ex)
								{
									if (ex.GetCode() == 301)
									{
										this.ReportProgress(2, "Forcing disconnection from FTP server.");
									}
									wT(ex);
								}
							}
							finally
							{
								if (bStopSSLBeforeDisconnecting && chy == 3)
								{
									StopSsl();
								}
								ConnectIfNeeded(false);
							}
							break;
						case ActionDownload:
							// Refuses to replace an existing local file when overwrite is off,
							// unless appending. A resume or append needs the local file to exist,
							// and it is then opened for appending.
							if (!overwriteLocalFile && localFile != null && localFile.Exists() && !bAppendToLocalFile)
							{
								throw new ArchiveException(148, "LocalFile already exists and Overwrite is False.");
							}
							if (remoteFile == null || remoteFile.Length == 0)
							{
								throw new ArchiveException(146, "Please specify a remote file for download.");
							}
							if (localFile != null)
							{
								if (myStartByte > 0L && !localFile.Exists())
								{
									throw new ArchiveException(145, "Local file does not exist and StartByte > 0");
								}
								if (bAppendToLocalFile && !localFile.Exists())
								{
									throw new ArchiveException(145, "Local file does not exist and AppendToLocalFile=True");
								}
								downloadTarget = new BufferedContentStream(new PathContentStream(localFile, myStartByte > 0L || bAppendToLocalFile));
								closeStreams = true;
							}
							else
							{
								downloadTarget = downloadStream;
							}
							// cfn[1].i is zeroed and then filled from the SIZE reply text after
							// the code, e.g. "213 1048576" gives 1048576. If SIZE fails, the value
							// stays 0.
							cfn[1].i = 0L;
							if (bCalculatePercentDone)
							{
								try
								{
									this.sendCommand("SIZE", remoteFile);
									cfn[1].i = long.Parse(StringUtil2.SliceFrom(ReplyLine, 4));
								}
								catch (ArchiveException)
								{
								}
							}
							// The state chosen here tells the data channel where the bytes go.
							// REST is sent only for a non-zero start byte, and the loop waits
							// until the data channel or an error reply resets the state to 0.
							dataSocket.SetState(downloadTarget != null ? TransferDownloadStream : TransferDownloadEvents);
							openDataChannel();
							dataSocket.SetWriter(downloadTarget);
							if (currentStartByte.Length > 0 && !currentStartByte.Equals("0"))
							{
								this.sendCommand("REST", currentStartByte);
							}
							this.sendCommand("RETR", remoteFile);
							while (dataSocket.GetState() != 0)
							{
								this.DoEvents();
							}
							break;
						case ActionUpload:
						case ActionAppend:
						case ActionStoreUnique:
							// STOU may run without a remote file name. The source is cfh when set;
							// otherwise a stream is opened from the local file and its length goes
							// to cfn[0].i.
							if (action != ActionStoreUnique && (remoteFile == null || remoteFile.Length == 0))
							{
								throw new ArchiveException(146, "Please specify a remote file for upload.");
							}
							if (localFile == null && cfh == null)
							{
								throw new ArchiveException(145, "Please specify a local file for upload.");
							}
							uploadSource = cfh;
							cfn[1].i = 0L;
							if (uploadSource == null)
							{
								uploadSource = new StreamWrapper(new FileContentStream(localFile));
								closeStreams = true;
								if (bCalculatePercentDone)
								{
									cfn[0].i = localFile.Length();
								}
							}
							else if (bCalculatePercentDone)
							{
								try
								{
									cfn[0].i = cfh.GetLength();
								}
								catch (IOException)
								{
								}
							}
							// The upload source skips to the start byte, matching the REST offset
							// sent to the server.
							if (myStartByte != 0L)
							{
								uploadSource.SetPosition(myStartByte);
							}
							dataSocket.SetState(TransferUpload);
							openDataChannel();
							dataSocket.SetReader(uploadSource);
							if (currentStartByte.Length > 0 && !currentStartByte.Equals("0"))
							{
								this.sendCommand("REST", currentStartByte);
							}
							switch (action)
							{
								case ActionUpload:
									this.sendCommand("STOR", remoteFile);
									break;
								case ActionAppend:
									this.sendCommand("APPE", remoteFile);
									break;
								case ActionStoreUnique:
									this.sendCommand("STOU", remoteFile);
									break;
							}
							while (dataSocket.GetState() != 0)
							{
								this.DoEvents();
							}
							break;
						case ActionDelete:
							this.sendCommand("DELE", remoteFile);
							break;
						case ActionRename:
							this.sendCommand("RNFR", remoteFile);
							this.sendCommand("RNTO", newPath);
							break;
						case ActionListNames:
							myDirListArray.Clear();
							// With MLST only, the entry comes back on the control channel as a
							// continuation line that starts with a space. Example: currentMulti "
							// type=file;size=10; a.txt\r\n" is parsed as "type=file;size=10;
							// a.txt". A reply without such a line adds no entry.
							if (bUseMLST && !bUseMLSD)
							{
								this.sendCommand("MLST", bApplyFileMaskLocally ? "" : remoteFile);
								if (currentMulti.Length <= 3 || currentMulti[0] != ' ')
								{
									break;
								}
								this.ParseListLine(StringUtil2.Slice(currentMulti, 1, currentMulti.Length - "\r\n".Length), TransferFacts);
								break;
							}
							// MLSD, NLST and LIST go over the data channel. With
							// ApplyFileMaskLocally the mask is not sent to the server, and
							// ParseListLine filters the entries instead.
							dataSocket.SetState(bUseMLSD ? TransferFacts : TransferNames);
							openDataChannel();
							this.sendCommand(bUseMLSD ? "MLSD" : "NLST", bApplyFileMaskLocally ? "" : remoteFile);
							while (dataSocket.GetState() != 0)
							{
								this.DoEvents();
							}
							break;
						case ActionListDirectory:
							myDirListArray.Clear();
							if (bUseMLST && !bUseMLSD)
							{
								this.sendCommand("MLST", bApplyFileMaskLocally ? "" : remoteFile);
								if (currentMulti.Length <= 3 || currentMulti[0] != ' ')
								{
									break;
								}
								this.ParseListLine(StringUtil2.Slice(currentMulti, 1, currentMulti.Length - "\r\n".Length), TransferFacts);
								break;
							}
							dataSocket.SetState(bUseMLSD ? TransferFacts : TransferList);
							openDataChannel();
							this.sendCommand(bUseMLSD ? "MLSD" : "LIST", bApplyFileMaskLocally ? "" : remoteFile);
							while (dataSocket.GetState() != 0)
							{
								this.DoEvents();
							}
							break;
						case ActionMakeDirectory:
							this.sendCommand("MKD", remoteFile);
							break;
						case ActionRemoveDirectory:
							this.sendCommand("RMD", remoteFile);
							break;
						case ActionTypeAscii:
							this.sendCommand("TYPE", "A");
							transferType = 1;
							break;
						case ActionTypeBinary:
							this.sendCommand("TYPE", "I");
							transferType = 2;
							break;
						case ActionSize:
							this.sendCommand("SIZE", remoteFile);
							break;
						case ActionModifiedTime:
							this.sendCommand("MDTM", remoteFile);
							break;
						case ActionModeZ:
							this.sendCommand("MODE", "Z");
							break;
						case ActionModeStream:
							this.sendCommand("MODE", "S");
							break;
						case ActionModeZLevel:
							this.sendCommand("OPTS MODE Z LEVEL", zCompressionLevel.ToString());
							break;
						// A custom command is sent with SingleLineCommandResponse as bFirstLine;
						// with no command, a pending reply is read instead.
						case ActionCommand:
							if (command != null && command.Length > 0)
							{
								sendCommand(command, null, bSingleLineCommandResponse);
							}
							else
							{
								this.ReadReply(bSingleLineCommandResponse);
							}
							break;
						default:
							break;
					}
				}
			}
			catch (IOException ex)
			{
				// IO failures become code 303, other non-archive failures code 0; the error is
				// held until the cleanup below has run.
				string msg = "Could not open LocalFile: " + ArchiveException.Describe(ex);
				ftpError = new ArchiveException(303, msg);
			}
			catch (ArchiveException ex)
			{
				ftpError = new ArchiveException(ex);
			}
			catch (Exception ex)
			{
				string msg = "Unknown error: " + ArchiveException.Describe(ex);
				ftpError = new ArchiveException(ex, 0, msg);
			}

			// When nothing was caught, TakeLastError supplies any stored error.
			if (ftpError == null)
			{
				ftpError = TakeLastError();
			}
			wT(null);

			try
			{
				// Drains the data channel: waits while it is busy, shuts it down, finishes it and
				// pumps until its state is 0. A failure here is kept only if no earlier error
				// exists.
				lock (SyncRoot)
				{
					while (dataSocket.IsBusy())
					{
						this.DoEvents();
					}
					dataSocket.Shutdown(false, false);
					dataSocket.Finish();
					while (dataSocket.GetState() != 0)
					{
						this.DoEvents();
					}
				}
			}
			catch (Exception ex)
			{
				if (ftpError == null)
				{
					ftpError = new ArchiveException(ex);
				}
			}
			finally
			{
				// closeStreams is forced true for streams opened here, so they are closed; a
				// caller's stream is closed only if base.kc() returned true.
				if (downloadTarget != null && closeStreams)
				{
					try
					{
						downloadTarget.Close();
					}
					catch (IOException)
					{
					}
					downloadTarget = null;
				}
				try
				{
					if (uploadSource != null && closeStreams)
					{
						uploadSource.Close();
					}
					uploadSource = null;
				}
				catch (Exception)
				{
				}
				try
				{
					// After a download, MDTM text such as "yyyyMMddHHmmss.fff" is parsed: the
					// fraction is added as milliseconds to the Unix-epoch time, and a main part
					// not exactly 14 characters long is skipped.
					if (action == ActionDownload && localFile != null && myPreserveFileTime)
					{
						this.sendCommand("MDTM", remoteFile);
						string mdtmFTPResult = StringUtil2.SliceFrom(ReplyLine, 4);
						int dotIndex = mdtmFTPResult.IndexOf(".", StringComparison.Ordinal);
						int partOfTheSecond = 0;
						if (dotIndex > 0)
						{
							partOfTheSecond = int.Parse(StringUtil2.SliceFrom(mdtmFTPResult, dotIndex + 1));
							mdtmFTPResult = StringUtil2.Slice(mdtmFTPResult, 0, dotIndex);
						}
						if (mdtmFTPResult.Length == 14)
						{
							DateTime tempTime = DateTime.ParseExact(mdtmFTPResult, "yyyyMMddHHmmss", null);
							localFile.SetLastModified((long)(tempTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds + partOfTheSecond));
						}
					}
					if (action == ActionUpload && localFile != null && myPreserveFileTime)
					{
						DateTimeFormatter transferFile = new DateTimeFormatter(localFile.GetLastModified());
						string fileTimeStamp = transferFile.Format("");
						// After an upload, MFMT sends the local file's formatted modification
						// time; failures on either side are reported with code 142 and never
						// thrown.
						sendCommand("MFMT", fileTimeStamp + " " + remoteFile, true, true);
					}
				}
				catch (Exception ex2)
				{
					this.OnError(142, "Failed to preserve file time. Error: " + ArchiveException.Describe(ex2));
				}
			}

			if (ftpError != null)
			{
				// A failed download that produced an empty local file removes that file. Code 301
				// is reworded to "Interrupted." while still connected and to "Timeout." otherwise.
				if (action == ActionDownload && localFile != null && localFile.Length() == 0L)
				{
					localFile.Delete();
				}
				if (ftpError.GetCode() == 301)
				{
					string tempString = IsConnected() ? "Interrupted." : "Timeout.";
					ftpError = new ArchiveException(ftpError, ftpError.GetCode(), tempString);
				}
			}

			if (ftpError == null)
			{
				ftpError = TakeLastError();
			}
			wT(null);

			try
			{
				// Reads the final reply of the action if none has been read yet; it throws only
				// when no error is already pending.
				if (!bReplyReceived && IsConnected())
				{
					ReadReply(false, ftpError == null);
				}
			}
			catch (Exception ex)
			{
				if (ftpError == null)
				{
					ftpError = new ArchiveException(ex);
				}
			}
			finally
			{
				// Always frees the session: ignorable errors apply to one action only, the data
				// state returns to idle and actionLock returns to 0.
				EndAction();
				ignorableErrors = new string[0];
				dataSocket.SetState(0);
				this.actionLock = 0;
			}

			// A failed logon disconnects, so the next action starts again with a full connect and
			// logon.
			if (ftpError != null && action == ActionLogon && IsConnected())
			{
				ConnectIfNeeded(false);
			}
			wT(ftpError);
			CheckPendingError();
		}

		/// <summary>
		/// Parses one line of a directory listing and reports the entry.
		/// </summary>
		public void ParseListLine(string s, int mode)
		{
			// Lines starting with any IgnoreEntries prefix, in any letter case, are dropped, and
			// "total ..." lines are dropped while CheckTotalEntry is on.
			for (int i = 0; i < ignoreEntries.Length; i++)
			{
				if (s.ToLower(CultureInfo.InvariantCulture).StartsWith(ignoreEntries[i].ToLower(
					CultureInfo.InvariantCulture), StringComparison.Ordinal))
				{
					return;
				}
			}

			try
			{
				if (s.ToLower(CultureInfo.InvariantCulture).StartsWith("total", StringComparison.Ordinal) && checkTotalEntry)
				{
					return;
				}

				string eName = "";
				string eDate = "";
				long eSize = 0;
				bool eIsDir = false;
				AttributeScanner dirInfo = null;

				// Parsers are tried in a fixed order: NLST names, MLSx facts, DirEntryPattern,
				// DirEntryFormat, then the Unix, DOS and fallback styles. A line no parser matches
				// is still reported, with an empty name.
				if (mode == TransferNames)
				{
					eName = s;
				}
				else if (mode == TransferFacts)
				{
					string remaining = s;
					int idx = -1;

					// Reads "key=value;" facts until a segment starts with a space or no ';'
					// remains, then takes the name after that one character. Example:
					// "type=dir;modify=x;size=0; docs" gives a directory named "docs". Facts
					// without '=' are skipped.
					while (true)
					{
						idx = remaining.IndexOf(";", StringComparison.Ordinal);

						if (idx < 0 || remaining[0] == ' ')
						{
							eName = StringUtil2.SliceFrom(remaining, 1);
							break;
						}

						string part = StringUtil2.Slice(remaining, 0, idx);
						remaining = StringUtil2.SliceFrom(remaining, idx + 1);

						int j = part.IndexOf("=", StringComparison.Ordinal);

						if (j > 0)
						{
							string mKey = StringUtil2.Slice(part, 0, j);
							string mVal = StringUtil2.SliceFrom(part, j + 1);

							mKey = mKey.ToLower(CultureInfo.InvariantCulture);
							mVal = mVal.ToLower(CultureInfo.InvariantCulture);

							if (mKey.Equals("type"))
							{
								eIsDir = mVal.Equals("dir");
							}
							else if (mKey.Equals("modify"))
							{
								eDate = mVal;
							}
							else if (mKey.Equals("size"))
							{
								eSize = long.Parse(mVal);
							}
						}
					}
				}
				else if (dirParser != null && (dirInfo = dirParser.Match(s)).Success())
				{
					// Each configured column reads its group from the match; commas are removed
					// from the size, so "1,024" becomes 1024.
					if (dirDirCol != -1)
					{
						eIsDir = dirInfo.Group(dirDirCol).Equals(dirDirValue);
					}

					if (dirSizeCol != -1)
					{
						string temp = dirInfo.Group(dirSizeCol);
						if (temp != null && temp.Length > 0)
						{
							eSize = long.Parse(RegexWrapper.Replace(temp, ",", ""));
						}
					}

					if (dirDateCol != -1)
					{
						eDate = dirInfo.Group(dirDateCol);
					}

					if (dirNameCol != -1)
					{
						eName = dirInfo.Group(dirNameCol);
					}
				}
				else if (myDirEntryFormat != null)
				{
					myDirEntryFormat.ReadHeaders(s);
					eIsDir = myDirEntryFormat.IsComplete();
					eSize = myDirEntryFormat.FileSize();
					eDate = myDirEntryFormat.FileTimes();
					eName = myDirEntryFormat.FileName();
				}
				else if ((dirInfo = unixStyle.Match(s)).Success())
				{
					// Example: "drwxr-xr-x 2 owner group 4096 <date> docs" gives a directory of
					// size 4096 named "docs"; an 'l' entry counts as a file.
					eIsDir = StringUtil2.EqualsIgnoreCase(dirInfo.Group(1), "d");
					eSize = long.Parse(dirInfo.Group(2));
					eDate = dirInfo.Group(3);
					eName = dirInfo.Group(4);
				}
				else if ((dirInfo = dosStyle.Match(s)).Success())
				{
					eDate = dirInfo.Group(1);
					eIsDir = StringUtil2.EqualsIgnoreCase(dirInfo.Group(2), "<DIR>");
					if (!eIsDir)
					{
						// A "<DIR>" entry keeps size 0, and a numeric entry has its commas removed
						// before parsing.
						eSize = long.Parse(RegexWrapper.Replace(dirInfo.Group(2), ",", ""));
					}
					eName = dirInfo.Group(3);
				}
				else if ((dirInfo = otherStyle.Match(s)).Success())
				{
					eName = dirInfo.Group(3);
					string sizeText = dirInfo.Group(1);
					if (sizeText != null && sizeText.Length > 0)
					{
						eSize = long.Parse(RegexWrapper.Replace(sizeText, ",", ""));
					}
					eDate = dirInfo.Group(2);
					eIsDir = false;
				}

				// With ApplyFileMaskLocally, entries whose names do not match remoteFile used as a
				// mask are dropped here.
				if (bApplyFileMaskLocally &&
					!FileMaskMatcher.Matches(eName, remoteFile, true))
				{
					return;
				}

				AddListEntry(s, eName, eIsDir, eSize, eDate);
			}
			catch (Exception)
			{
				// Any parse failure, such as an oversized size, reports the raw line as the name,
				// with size 0 and no date.
				AddListEntry(s, s, false, 0, "");
			}
		}

		/// <summary>
		/// Posts log lines to the user application.
		/// </summary>
		public override void OnConnectionLog(string text, int level, string module, string extra)
		{
			// Log lines go straight to the sink on the calling thread; the extra argument is not
			// passed on.
			if (myEvent != null)
				myEvent.OnLog(text, level, module);
		}

		/// <summary>
		/// Posts the start of a transfer to the user application.
		/// </summary>
		public override void OnStartTransfer(int i)
		{
			// With SynchronizeDIEvents on and an owning thread set, a call from another thread is
			// queued and blocks in waitForDispatch until ProcessLoop delivers it on the owning
			// thread.
			if (bSynchronizeDIEvents && bqm != null &&
				(ReaderFactory.CurrentThread() != bqm))
			{
				dirLock.QueueProgress(i);
				waitForDispatch();
				return;
			}
			if (myEvent != null)
				myEvent.OnStartTransfer(i);
		}

		/// <summary>
		/// Posts the transfer status to user application.
		/// </summary>
		public override void OnTransferData(int i, long transferredBytes, byte[] b)
		{
			if (bSynchronizeDIEvents && bqm != null &&
				(ReaderFactory.CurrentThread() != bqm))
			{
				dirLock.QueueChunk(i, transferredBytes, b);
				waitForDispatch();
				return;
			}
			// The third argument comes from cfn[i].m(transferredBytes) only when
			// CalculatePercentDone is on, and is 0 otherwise.
			if (myEvent != null)
				myEvent.OnTransfer(i,
					transferredBytes, bCalculatePercentDone ?
					cfn[i].m(transferredBytes) : 0, b);
		}

		/// <summary>
		/// Posts the end of a transfer to the user application.
		/// </summary>
		public override void OnEndTransfer(int i)
		{
			if (bSynchronizeDIEvents && bqm != null &&
				(ReaderFactory.CurrentThread() != bqm))
			{
				dirLock.QueueFinish(i);
				waitForDispatch();
				return;
			}
			if (myEvent != null)
				myEvent.OnEndTransfer(i);
		}

		/// <summary>
		/// Posts the error message to the user application.
		/// </summary>
		public override void OnError(int ec, string msg)
		{
			if (myEvent != null)
				myEvent.OnError(ec, msg);
		}

		/// <summary>
		/// Posts the status messages to the user application.
		/// </summary>
		public override void ReportProgress(int direction, string msg)
		{
			// direction is 0 for sent commands, 1 for received reply lines and 2 for status text,
			// as used by sendCommand, ReadReply and the connect methods.
			if (myEvent != null)
				myEvent.OnPITrail(direction, msg);
		}

		/// <summary>
		/// Stores a directory entry and raises the directory list event.
		/// </summary>
		public void AddListEntry(string line, string name, bool isDir,
			long size, string date)
		{
			// Off-thread calls are queued and replayed on the owning thread, which stores the
			// entry there. The maxDirEntries cap limits only what is stored; OnDirList fires for
			// every entry.
			if (bSynchronizeDIEvents && bqm != null &&
				(ReaderFactory.CurrentThread() != bqm))
			{
				dirLock.QueueRequest(line, name, isDir, size, date);
				waitForDispatch();
				return;
			}

			if (maxDirEntries == -1 || (maxDirEntries > 0
				&& myDirListArray.Count < maxDirEntries))
			{
				DirEntry dirEntry = new DirEntry(line, name, isDir, false, size, date);
				myDirListArray.Add(dirEntry);
			}
			if (myEvent != null)
				myEvent.OnDirList(line, name, isDir, size, date);
		}
	}
}
