using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Settings kept by a configurable component. Config("Name=Value") stores a value and answers
	/// "", Config("Name") answers the stored value ("" when unset); names ignore case. The SSL
	/// server certificate is kept as given, read from a file or set from its encoded form.
	/// </summary>
	internal abstract class ComponentConfig
	{
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		protected int ServerCertStoreType;
		protected byte[] ServerCertStore;
		protected string ServerCertPassword = "";
		protected string ServerCertSubject = "";

		protected string Config(string setting)
		{
			if (setting == null) return "";
			int eq = setting.IndexOf('=');
			if (eq < 0)
			{
				string value;
				return settings.TryGetValue(setting.Trim(), out value) ? value : "";
			}
			settings[setting.Substring(0, eq).Trim()] = setting.Substring(eq + 1);
			return "";
		}

		/// <summary>Reads the server certificate store from a file (a missing file throws).</summary>
		protected void LoadServerCertFile(string path)
		{
			ServerCertStore = File.ReadAllBytes(path);
			ServerCertStoreType = 2;
		}

		protected void SetServerCert(int storeType, string encoded, string password, string subject)
		{
			ServerCertStoreType = storeType;
			ServerCertStore = encoded == null ? null : Encoding.UTF8.GetBytes(encoded);
			ServerCertPassword = password ?? "";
			ServerCertSubject = subject ?? "";
		}
	}
}
