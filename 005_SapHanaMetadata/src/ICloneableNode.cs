namespace SapHana.Metadata
{
	/// <summary>Marker of expression nodes that can be copied (ColumnProxyNode.CloneNode); it declares no members.</summary>
	internal interface ICloneableNode
	{
	}
}
