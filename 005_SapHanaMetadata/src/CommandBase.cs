namespace SapHana.Metadata
{
	/// <summary>A script command: runs against a handle (ConnectionHandle3.lV runs one on an input item).</summary>
	internal interface CommandBase
	{
		void Execute(ConnectionHandle3 handle);
	}
}
