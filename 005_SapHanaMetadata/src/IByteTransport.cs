namespace SapHana.Metadata
{
	/// <summary>Marks a byte transport of the protocol session (a TCP/TLS client or an SSH tunnel).</summary>
	internal interface IByteTransport
	{
	}
}
