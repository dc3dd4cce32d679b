using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The groups of a window's rows by PARTITION BY key: Mo finds a group's first row, ak stores it,
	/// Sa lists the stored rows. Keys are compared under the query's execution context.
	/// </summary>
	internal class WindowPartitionGroups : ISqlVisitor
	{
		private readonly SortedDictionary<PartitionKey, ArgumentList> groups;

		public WindowPartitionGroups(IExecutionContext context)
		{
			this.groups = new SortedDictionary<PartitionKey, ArgumentList>(Comparer<PartitionKey>.Create((a, b) => a.d(b, context)));
		}

		public IArgumentList Mo(PartitionKey key)
		{
			ArgumentList row;
			return this.groups.TryGetValue(key, out row) ? row : null;
		}

		public void ak(PartitionKey key, ArgumentList row)
		{
			this.groups[key] = row;
		}

		public IEnumerable<ArgumentList> Sa()
		{
			return this.groups.Values;
		}

		public void Clear()
		{
			this.groups.Clear();
		}
	}
}
