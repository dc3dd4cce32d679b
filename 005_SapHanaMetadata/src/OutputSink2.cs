namespace SapHana.Metadata
{
	/// <summary>Takes each row a JsonStream has built on the handle (O), in place of the handle's own result list.</summary>
	internal interface OutputSink2
	{
		void O(ConnectionHandle3 handle);
	}
}
