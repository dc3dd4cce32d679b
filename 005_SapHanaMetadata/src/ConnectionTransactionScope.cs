namespace SapHana.Metadata
{
	/// <summary>The transaction scope a connection takes part in. Nothing in the library reads or builds one; a connection answers it through GetService.</summary>
	internal class ConnectionTransactionScope
	{
	}
}
