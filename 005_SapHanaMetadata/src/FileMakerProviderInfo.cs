namespace SapHana.Metadata
{
	/// <summary>FileMaker is reached through its ODBC driver, with the System.Data.Odbc provider.</summary>
	internal class FileMakerProviderInfo : ProviderAssembly
	{
		public FileMakerProviderInfo() : base("System.Data.Odbc")
		{
		}
	}
}
