namespace SapHana.Metadata
{
	/// <summary>Marker of expression nodes that can be copied (Lu.CloneNode); it declares no members.</summary>
	internal interface KZ
	{
	}
}
