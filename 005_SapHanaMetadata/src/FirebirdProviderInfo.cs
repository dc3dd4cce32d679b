namespace SapHana.Metadata
{
	/// <summary>Firebird is reached through its ODBC driver, with the System.Data.Odbc provider.</summary>
	internal class FirebirdProviderInfo : ProviderAssembly
	{
		public FirebirdProviderInfo() : base("System.Data.Odbc")
		{
		}
	}
}
