namespace SapHana.Metadata
{
	/// <summary>Base of the providers a connection asks for its schema names and definitions.</summary>
	internal abstract class SchemaProviderBase
	{
	}
}
