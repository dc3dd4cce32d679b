namespace SapHana.Metadata
{
	/// <summary>
	/// Marks the components whose owner receives their events: the cloud storage clients and the
	/// message components. Each component declares its events in its own interface.
	/// </summary>
	internal interface IMetadataSink
	{
	}
}
