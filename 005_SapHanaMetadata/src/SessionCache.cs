using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>The session cache of a connection: ajp reads the entry kept under a name (null when none), oS keeps one.</summary>
	internal sealed class SessionCache
	{
		private readonly Dictionary<string, FunctionState> entries = new Dictionary<string, FunctionState>();

		public FunctionState ajp(string name)
		{
			lock (entries)
			{
				FunctionState entry;
				return name != null && entries.TryGetValue(name, out entry) ? entry : null;
			}
		}

		public void oS(string name, FunctionState entry)
		{
			lock (entries)
			{
				entries[name] = entry;
			}
		}
	}
}
