namespace SapHana.Metadata
{
	/// <summary>The connection options of an ADO.NET provider: P the connection properties it reads, a whether they are required.</summary>
	internal class ProviderOptions
	{
		public string[] P = new string[0];
		public bool a;
	}
}
