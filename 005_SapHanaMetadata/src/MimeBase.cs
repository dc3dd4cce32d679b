namespace SapHana.Metadata
{
	/// <summary>
	/// Base of the configurable components (XML writer, EDI and S/MIME handlers, HTTP agents). It
	/// keeps a log level, its text encoding (W sets it, kU reads it), the attempt count S and a
	/// flag set with i. The base knows no configuration settings and answers "" for them; errors
	/// reported to it are thrown, progress reports have no listener here.
	/// </summary>
	internal abstract class MimeBase
	{
		private int logLevel;
		private bool flag;
		private string encoding = "utf-8";

		/// <summary>How many attempts (the first request and its redirects) an operation may take.</summary>
		public int S = 1;

		protected MimeBase(object owner)
		{
		}

		public void W(string encodingName) { this.encoding = string.IsNullOrEmpty(encodingName) ? "utf-8" : encodingName; }
		public string kU() { return this.encoding; }

		public virtual int GetLogLevel() { return this.logLevel; }
		public virtual void SetLogLevel(int level) { this.logLevel = level; }

		/// <summary>Sets the component flag (read back with i()).</summary>
		public void i(bool value) { this.flag = value; }
		public bool i() { return this.flag; }

		protected internal virtual string GetProperty(ArgumentReader request) { return ""; }
		protected internal virtual string ApplyConfigurationSetting(ArgumentReader request) { return this.GetProperty(request); }

		public virtual void OnError(int code, string message) { throw new ArchiveException(code, message); }
		public virtual void ReportError(int code, string message) { this.OnError(code, message); }

		public virtual void ReportProgress(int code, string message)
		{
		}
	}
}
