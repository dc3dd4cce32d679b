using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>The rows of each group of a window function, keyed by the group's value (PartitionKey).</summary>
	internal interface ISqlVisitor
	{
		IArgumentList Mo(PartitionKey key);
		void ak(PartitionKey key, ArgumentList row);
		IEnumerable<ArgumentList> Sa();
		void Clear();
	}
}
