namespace SapHana.Metadata
{
	/// <summary>Event handler given to a ConnectionHandle2.</summary>
	internal interface ConnectionHandler
	{
	}
}
