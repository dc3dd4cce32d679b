namespace SapHana.Metadata
{
	/// <summary>Holds one node of the query-processing model: i reads it, O replaces it.</summary>
	internal class NodeHolder<T>
	{
		private T item;

		public NodeHolder(T item)
		{
			this.item = item;
		}

		public T i()
		{
			return this.item;
		}

		public void O(T item)
		{
			this.item = item;
		}
	}
}
