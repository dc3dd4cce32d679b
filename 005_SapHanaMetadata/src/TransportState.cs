namespace SapHana.Metadata
{
	/// <summary>The state of a connection's transport. Nothing in the library reads or builds one; a connection answers it through GetService.</summary>
	internal class TransportState
	{
	}
}
