namespace SapHana.Metadata
{
	/// <summary>The schemas a connection can list, and the definition text of one of them.</summary>
	internal interface ISchemaDefinition
	{
		ItemList3<string> ListSchemas();
		string GetSchema(string name);
	}
}
