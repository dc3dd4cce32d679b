namespace SapHana.Metadata
{
	/// <summary>
	/// The PARTITION BY key of a row in a window. It compares as an ORDER BY key does; set to compare
	/// values only (Yk(true)), rows of equal values fall in the same group.
	/// </summary>
	internal class PartitionKey : OrderByKey
	{
		public PartitionKey(params IValue[] values) : base(values)
		{
		}
	}
}
