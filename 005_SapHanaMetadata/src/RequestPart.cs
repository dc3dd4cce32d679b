namespace SapHana.Metadata
{
	/// <summary>Base of the parts of a request that are sent again after a failure; a part formats itself for the log.</summary>
	internal abstract class RequestPart
	{
	}
}
