using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Asks the query-execution model to run a query again after changing it: O is the kind of
	/// change (hs: invert a two-table join so a pushed LIMIT applies to the first table), u the
	/// data the change needs (for hs the TablePair to swap).
	/// </summary>
	internal class RetryException : Exception
	{
		public enum RetryKind
		{
			hs
		}

		private readonly RetryKind kind;
		private readonly object payload;

		public RetryException(RetryKind kind, object payload) : base("The query has to be run again after it is modified (" + kind + ").")
		{
			this.kind = kind;
			this.payload = payload;
		}

		public RetryKind O()
		{
			return kind;
		}

		public object u()
		{
			return payload;
		}
	}
}
