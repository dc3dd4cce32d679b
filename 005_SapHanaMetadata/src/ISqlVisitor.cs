using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>The rows of each group of a window function, keyed by the group's value (OK).</summary>
	internal interface ISqlVisitor
	{
		IArgumentList Mo(OK key);
		void ak(OK key, ArgumentList row);
		IEnumerable<ArgumentList> Sa();
		void Clear();
	}
}
