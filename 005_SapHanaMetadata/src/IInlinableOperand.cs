namespace SapHana.Metadata
{
	/// <summary>
	/// Marks an operand node whose value, once known to be constant, may be written into the SQL
	/// sent to the source in its place.
	/// </summary>
	internal interface IInlinableOperand : ISqlNode
	{
	}
}
