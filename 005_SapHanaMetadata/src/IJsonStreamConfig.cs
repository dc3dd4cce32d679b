namespace SapHana.Metadata
{
	/// <summary>Marks the readers that turn streamed text (JSON, CSV, fixed width) into result rows.</summary>
	internal interface IJsonStreamConfig
	{
	}
}
