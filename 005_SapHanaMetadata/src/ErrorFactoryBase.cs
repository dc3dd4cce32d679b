namespace SapHana.Metadata
{
	/// <summary>
	/// A table of localized messages: Localize returns the text for message in language, or
	/// message itself when there is none.
	/// </summary>
	internal interface ErrorFactoryBase
	{
		string Localize(string language, string message);
	}
}
