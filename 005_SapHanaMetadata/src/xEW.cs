namespace SapHana.Metadata
{
	/// <summary>Event receiver of an xEj component; no events are raised through it.</summary>
	internal interface xEW
	{
	}
}
