namespace SapHana.Metadata
{
	/// <summary>The state a connection keeps for its session. Nothing in the library reads or builds one; a connection answers it through GetService.</summary>
	internal class ConnectionSessionState
	{
	}
}
