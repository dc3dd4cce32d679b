namespace SapHana.Metadata
{
	/// <summary>The connection details a connection reports. Nothing in the library reads or builds one; a connection answers it through GetService.</summary>
	internal class ConnectionDetails
	{
	}
}
