/*
 * Adapts a PGP processor to the EDI provider interfaces. The constructor wires the source as a
 * message sink and/or a PGP event listener, depending on which interfaces it implements, and
 * creates the log writer and the PgpProcessor, both given this handler. Input data, file bytes,
 * provider selection, log level and several settings are forwarded to the PgpProcessor. Log,
 * warning and error callbacks go to the event listener, while reported errors and file content go
 * to the sink. Status entries are also appended to the log file when the log options contain
 * "status" or "all".
 */
namespace SapHana.Metadata
{
	using System;
	using System.Globalization;

	internal sealed class SecureEdiHandler : MimeBase, IEdiProvider, IPgpEventListener {
		/// <summary>
		/// Log writer created with this handler; LogEntry appends to it, and the LogFilename
		/// setting reads and sets its file name.
		/// </summary>
		protected internal LogFileWriter Writer;
		private IEdiMessageSink sink;
		private IPgpEventListener eventListener;
		private PgpProcessor pgpProcessor;
		private bool contentTypeInPayload;
		private bool requireEncryption;
		private bool requireSignature;
		/// <summary>
		/// Set by LogWarning and LogError even when no listener receives the call.
		/// </summary>
		private bool warningLogged;
		private bool errorLogged;
		public string version = "";
		public string sourceName = "";
		public string targetName = "";
		public string pgpKeyName = "";
		public string senderId = "";
		public string receiverId = "";
		public string pgpPassphrase = "";
		public string signerId = "";
		public string standardName = "";
		private string extraHeader = "";
		public string transactionId = "";
		private ObjectList headers = new ObjectList();
		private byte[] signatureBytes = ConnectionContext.h;
		public byte[] payloadBytes = ConnectionContext.h;
		public string outputFile = "";
		private bool contentFilenameSet = true;
		private bool enabled = true;
		public string logFileNameSuffix = "";
		private byte[] receiptBytes = ConnectionContext.h;
		private string extraName = "";
		private string extraValue = "";
		private string extraType = "";
		private X12DefaultConfig defaultConfig = new X12DefaultConfig();
		private string extraInfo = "";
		protected internal string contentFilename = "";
		protected internal byte[] contentBytes = ConnectionContext.h;
		/// <summary>
		/// Exposed through the TimeCFormat setting; the default is a year-to-seconds .NET date
		/// pattern.
		/// </summary>
		private string timeFormat = "yyyyMMddHHmmss";
		private string timeQualifier = "";
		/// <summary>
		/// Comma-separated option list; ContainsLogOption matches entries in it by substring.
		/// </summary>
		private string logOptions = "status,errors";

		/// <summary>
		/// A source implementing both interfaces fills both fields; one implementing neither leaves
		/// them null, and the related callbacks are then dropped.
		/// </summary>
		public SecureEdiHandler(object source, object context) : base(context)
		{
			if (source is IEdiMessageSink)
			{
				this.sink = ((IEdiMessageSink) source);
			}
			if (source is IPgpEventListener)
			{
				this.eventListener = ((IPgpEventListener) source);
			}
			this.Writer = new LogFileWriter(this);
			this.pgpProcessor = new PgpProcessor(this, context);
		}

		public string GetLogOptions()
		{
			return this.logOptions;
		}

		public void SetLogOptions(string c)
		{
			this.logOptions = c;
		}

		protected internal bool ContainsLogOption(string c)
		{
			// Ordinal, case-sensitive substring search; "all" enables every option. Example:
			// "status,errors" matches "status" but not "payload".
			return this.logOptions.IndexOf(LogAll, StringComparison.Ordinal) != -1 || this.logOptions.IndexOf(c, StringComparison.Ordinal) != -1;
		}

		public void WriteMessageLog(string c)
		{
			this.Writer.WriteMessage(c);
		}
		
		public void SetRecipientName(string c)
		{
			this.pgpPassphrase = c;
		}
		
		public void SetPgpKeyName(string c)
		{
			this.pgpKeyName = c;
		}
		
		public string GetPgpProvider()
		{
			return this.pgpProcessor.GetProvider();
		}
		
		public void SetPgpProvider(string c)
		{
			this.pgpProcessor.SetProvider(c);
		}
		
		public bool IsRequireEncryption()
		{
			return this.requireEncryption;
		}
		
		public void SetRequireEncryption(bool c)
		{
			this.requireEncryption = c;
		}
		
		public bool IsRequireSignature()
		{
			return this.requireSignature;
		}
		
		public void SetRequireSignature(bool c)
		{
			this.requireSignature = c;
		}
		
		public void WriteData(byte[] c)
		{
			this.pgpProcessor.SetInputMessage(c);
		}
		
		public void WriteFileBytes(byte[] c)
		{
			this.pgpProcessor.SetFileBytes(c);
		}
		
		public void SetContentFilename(string c)
		{
			this.contentFilenameSet = true;
			this.contentFilename = c;
		}
		
		public void SetStandardName(string c)
		{
			this.standardName = c;
		}
		
		public void SetTransactionId(string c)
		{
			this.transactionId = c;
		}
		
		public string GetLogFilename()
		{
			return this.Writer.GetFileName();
		}

		public void SetLogFilename(string c)
		{
			this.Writer.SetFileName(c);
		}
		
		#region ConnectionPropertyProvider Functions
		
		public override int GetLogLevel()
		{
			return this.pgpProcessor.GetLogLevel();
		}

		public override void SetLogLevel(int c)
		{
			this.pgpProcessor.SetLogLevel(c);
		}

		/// <summary>
		/// Appends the transaction id and returns true only for the name TransactionId; any other
		/// name leaves c unchanged and returns false.
		/// </summary>
		public bool TryGetTransactionId(CharBuilder c, string name)
		{
			if (StringUtil2.SameText(name, "TransactionId"))
			{
				c.Append(this.transactionId);
			}
			else
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// A query returns the current value as text; a set applies the value and returns an empty
		/// string. Unrecognised names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigurationSetting(ArgumentReader c)
		{
			if (c.Matches("TimeCFormat"))
			{
				if (c.IsQuery())
				{
					return this.timeFormat;
				}
				this.timeFormat = c.GetString();
			}
			else if (c.Matches("TimeCQualifier"))
			{
				if (c.IsQuery())
				{
					return this.timeQualifier;
				}
				this.timeQualifier = c.GetString();
			}
			else if (c.Matches("LogFilename"))
			{
				if (c.IsQuery())
				{
					return this.GetLogFilename();
				}
				this.SetLogFilename(c.GetString());
			}
			else if (c.Matches("ContentTypeInPayload"))
			{
				if (c.IsQuery())
				{
					return this.contentTypeInPayload.ToString();
				}
				this.contentTypeInPayload = c.GetBool();
			}
			else if (c.Matches("VerifyHeaders"))
			{
				if (c.IsQuery())
				{
					return this.pgpProcessor.IsVerifyHeaders().ToString();
				}
				this.pgpProcessor.SetVerifyHeaders(c.GetBool());
			}
			else if (c.Matches("PGPProvider"))
			{
				if (c.IsQuery())
				{
					return this.GetPgpProvider();
				}
				this.SetPgpProvider(c.GetText());
			}
			else if (c.Matches("PGPProviderType"))
			{
				if (c.IsQuery())
				{
					return "" + this.pgpProcessor.GetProviderType();
				}
				this.pgpProcessor.SetProviderType(c.GetInt());
			}
			else if (c.Matches("ValidatePGPParams"))
			{
				if (c.IsQuery())
				{
					return this.pgpProcessor.IsValidateParams().ToString();
				}
				this.pgpProcessor.SetValidateParams(c.GetBool());
			}
			else if (c.Matches("LogLevel"))
			{
				if (c.IsQuery())
				{
					return "" + this.GetLogLevel();
				}
				this.SetLogLevel(c.GetInt());
			}
			else if (c.Matches("RequireEncryption"))
			{
				if (c.IsQuery())
				{
					return this.IsRequireEncryption().ToString();
				}
				this.SetRequireEncryption(c.GetBool());
			}
			else if (c.Matches("LogOptions"))
			{
				if (c.IsQuery())
				{
					return this.GetLogOptions();
				}
				// Lowercased with the invariant culture so the ordinal checks in ContainsLogOption
				// match the lowercase option names.
				this.SetLogOptions(c.GetText().ToLower(CultureInfo.InvariantCulture));
			}
			else if (c.Matches("RequireSignature"))
			{
				if (c.IsQuery())
				{
					return this.IsRequireSignature().ToString();
				}
				this.SetRequireSignature(c.GetBool());
			}
			else
			{
				return base.ApplyConfigurationSetting(c);
			}
			return "";
		}
		
		#endregion
		
		#region EDIProvider Functions
		
		/// <summary>
		/// The entry goes to the listener, and it is also appended with a newline under the ".log"
		/// name when status or all logging is enabled.
		/// </summary>
		public void LogEntry(string c)
		{
			if (this.eventListener != null)
			{
				this.eventListener.LogEntry(c);
			}
			if (ContainsLogOption(LogStatus))
			{
				this.Writer.Append(".log", c + ConnectionContext.NewLine);
			}
		}

		public void LogWithArgs(string c, string t, string[] h)
		{
			if (this.eventListener != null)
			{
				this.eventListener.LogWithArgs(c, t, h);
			}
		}
		
		public void LogWarning(string c, string t)
		{
			if (this.eventListener != null)
			{
				this.eventListener.LogWarning(c, t);
			}
			this.warningLogged = true;
		}
		
		public void LogError(string t, string c, string x)
		{
			if (this.eventListener != null)
			{
				this.eventListener.LogError(t, c, x);
			}
			this.errorLogged = true;
		}
		
		public void LogElement(string c, int t)
		{
			if (this.eventListener != null)
			{
				this.eventListener.LogElement(c, t);
			}
		}
		
		public void LogRepeats(long t, int c, int x, bool[] h)
		{
			if (this.eventListener != null)
			{
				this.eventListener.LogRepeats(t, c, x, h);
			}
		}
		
		public override void ReportError(int t, string c)
		{
			if (this.sink != null)
			{
				this.sink.ReportError(t, c);
			}
		}
		
		public void WriteFileContent(string c, byte[] t)
		{
			if (this.sink != null)
			{
				this.sink.WriteFile(c, t);
			}
		}
		#endregion

		/// <summary>
		/// Option names looked for in logOptions; "all" turns on every option.
		/// </summary>
		private static readonly string LogAll = "all";
		private static readonly string LogStatus = "status";
		private static readonly string LogErrors = "errors";
		private static readonly string LogRequest = "request";
		private static readonly string LogPayload = "payload";
		private static readonly string LogReceipt = "receipt";
	}
}
