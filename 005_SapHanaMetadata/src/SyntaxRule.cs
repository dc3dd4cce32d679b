using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// A syntax note of a segment or composite: its type (P sets, e reads: 1 exclusion, 2 paired,
	/// 3 required, 4 only one, 5 conditional, 6 list conditional, 7 if the first is present none
	/// of the others may be; 0 unknown) and the names of the elements it ties together (m adds one).
	/// </summary>
	internal class SyntaxRule
	{
		private int type;
		private readonly List<string> names = new List<string>();

		public void P(int value)
		{
			type = value;
		}

		public int e()
		{
			return type;
		}

		public void m(string name)
		{
			names.Add(name);
		}

		/// <summary>The broken rule described for an error report, or null when the rule holds.</summary>
		internal string Check(Func<string, bool> present)
		{
			int count = 0;
			foreach (string name in names)
			{
				if (present(name))
				{
					count++;
				}
			}
			bool first = names.Count > 0 && present(names[0]);
			string list = string.Join(", ", names);
			switch (type)
			{
				case 1:
				case 4:
					return count > 1 ? "only one of " + list + " may be present." : null;
				case 2:
					return count > 0 && count < names.Count ? "if any of " + list + " is present, all must be present." : null;
				case 3:
					return count == 0 ? "at least one of " + list + " is required." : null;
				case 5:
					return first && count < names.Count ? "when " + names[0] + " is present, all of " + list + " are required." : null;
				case 6:
					return first && count < 2 && names.Count > 1 ? "when " + names[0] + " is present, at least one more of " + list + " is required." : null;
				case 7:
					return first && count > 1 ? "when " + names[0] + " is present, none of the others of " + list + " may be." : null;
				default:
					return null;
			}
		}
	}
}
