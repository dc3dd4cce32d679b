namespace SapHana.Metadata
{
	/// <summary>The event receiver of a JSON text sink (the JSON parser hands its events to it).</summary>
	internal interface SessionHost : IJsonEventHandler
	{
	}
}
