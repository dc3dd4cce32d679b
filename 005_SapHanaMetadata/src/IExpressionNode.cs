namespace SapHana.Metadata
{
	/// <summary>Marker interface of expression-tree nodes; it declares no members.</summary>
	internal interface IExpressionNode
	{
	}
}
