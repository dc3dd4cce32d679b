namespace SapHana.Metadata
{
	/// <summary>Operations a provider may refuse (see DataConnection.Do): N is SELECT ... INTO, which creates a table.</summary>
	internal static class ProviderOperation
	{
		public const string N = "SELECTINTO";
	}
}
