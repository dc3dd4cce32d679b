namespace SapHana.Metadata
{
	/// <summary>Event receiver of an xgF component; no events are raised through it.</summary>
	internal interface xgi
	{
	}
}
