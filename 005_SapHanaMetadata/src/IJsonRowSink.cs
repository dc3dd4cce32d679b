namespace SapHana.Metadata
{
	/// <summary>
	/// Takes the rows a JsonStreamFlatten has built on the handle, in place of the handle's own
	/// result list: O an object row, u a row of the column table.
	/// </summary>
	internal interface IJsonRowSink
	{
		void O(ConnectionHandle3 handle);
		void u(ConnectionHandle3 handle);
	}
}
