namespace SapHana.Metadata
{
	/// <summary>A named set of EDI schemas and the resource it reads them from (X12DefaultConfig's base).</summary>
	internal class SchemaBag
	{
		public readonly string Path;
		public readonly string Name;
		public readonly string ResourceName;

		public SchemaBag(string path, string name, string resourceName)
		{
			Path = path ?? "";
			Name = name ?? "";
			ResourceName = resourceName ?? "";
		}
	}
}
