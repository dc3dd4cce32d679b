using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>Which elements may hold which directives; khf: the elements whose results can be cached (script and call).</summary>
	internal static class ParentRules
	{
		public static readonly NameSet khf = new NameSet("rsb:script", "api:script", "arc:script", "rsb:call", "api:call", "arc:call");

		internal sealed class NameSet
		{
			private readonly HashSet<string> names;

			public NameSet(params string[] names)
			{
				this.names = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
			}

			/// <summary>True when the element name is in the set.</summary>
			public bool C(object name)
			{
				return name != null && this.names.Contains(name.ToString());
			}
		}
	}
}
