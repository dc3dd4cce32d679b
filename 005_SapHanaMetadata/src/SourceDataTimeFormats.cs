namespace SapHana.Metadata
{
	/// <summary>
	/// The date and time text formats of a data source; callers that have none pass null, which
	/// means the invariant formats.
	/// </summary>
	internal sealed class SourceDataTimeFormats
	{
	}
}
