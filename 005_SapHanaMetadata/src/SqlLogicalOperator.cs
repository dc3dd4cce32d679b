namespace SapHana.Metadata
{
	/// <summary>The operator joining two conditions.</summary>
	internal enum SqlLogicalOperator
	{
		And,
		Or
	}
}
