namespace SapHana.Metadata
{
	/// <summary>The data source a connection reads from. Nothing in the library reads or builds one; a connection answers it through GetService.</summary>
	internal class ConnectionDataSource
	{
	}
}
