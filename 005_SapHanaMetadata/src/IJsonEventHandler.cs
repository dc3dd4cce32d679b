namespace SapHana.Metadata
{
	/// <summary>
	/// Receives the events of a JsonParser: the document starts, an element (a member name or a
	/// bracket) starts or ends, a value is read, and the input ends.
	/// </summary>
	internal interface IJsonEventHandler
	{
		void OnStartDocument();
		void OnStartElement(string name);
		void OnEndElement(string name);
		void OnValue(string value);
		void OnEndOfInput();
	}
}
