using System;
using System.Collections.Generic;
using System.Text.Json;

namespace SapHana.Metadata
{
	/// <summary>
	/// A parsed JSON document shared by the JSON functions of one row. Config takes "Name=Value"
	/// settings; Parse reads the text (only while enabled); Dispose releases the document.
	/// </summary>
	internal sealed class CacheSession : IDisposable
	{
		private readonly SessionHost host;
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private bool enabled;
		private JsonDocument document;

		public CacheSession(SessionHost host)
		{
			this.host = host;
		}

		public void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}

		public void Config(string setting)
		{
			int eq = setting.IndexOf('=');
			if (eq <= 0) throw new ArgumentException("Expected Name=Value: '" + setting + "'.");
			this.settings[setting.Substring(0, eq).Trim()] = setting.Substring(eq + 1).Trim();
		}

		public void Parse(string json)
		{
			if (!this.enabled) throw new InvalidOperationException("The session is not enabled.");
			JsonDocument parsed = JsonDocument.Parse(json);
			if (this.document != null) this.document.Dispose();
			this.document = parsed;
		}

		public JsonElement GetRoot()
		{
			if (this.document == null) throw new InvalidOperationException("No JSON has been parsed.");
			return this.document.RootElement;
		}

		public void Dispose()
		{
			if (this.document != null) this.document.Dispose();
			this.document = null;
		}
	}
}
