using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The compatibility behaviours switched on for the process: K tells whether the one numbered
	/// mode is on. None is switched on unless Set is called.
	/// </summary>
	internal static class LegacyMode
	{
		private static readonly HashSet<int> modes = new HashSet<int>();

		public static bool K(int mode)
		{
			lock (modes)
			{
				return modes.Contains(mode);
			}
		}

		public static void Set(int mode, bool on)
		{
			lock (modes)
			{
				if (on)
				{
					modes.Add(mode);
				}
				else
				{
					modes.Remove(mode);
				}
			}
		}
	}
}
