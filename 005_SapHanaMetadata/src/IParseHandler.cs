namespace SapHana.Metadata
{
	/// <summary>
	/// Receives the markup events of an XmlTextParser: text, ignorable whitespace, entities (the
	/// handler may replace value[0]), start and end tags, namespace declarations and their end,
	/// declarations, comments, marked sections, DOCTYPE and errors. A stream reader
	/// (XmlStreamParser) reports the parts of an XML stream instead: its header, each complete child
	/// element of the root and its end.
	/// </summary>
	internal interface IParseHandler
	{
		void WriteText(string text);
		void OnXmlDeclaration(string prefix, string namespaceUri);
		void OnDocumentEnd(string prefix);
		void WriteRaw(string whitespace);
		void ResolveEntity(string entity, string[] value);
		void WriteStartElement(string ns, string localName, string qualifiedName, bool isEmpty);
		void WriteEndElement(string ns, string localName, string qualifiedName, bool isEmpty);
		void WriteProcessingInstruction(string text);
		void WriteComment(string text);
		void WriteEvdeFen(string name, string text);
		void WriteDeclaration(string text);
		void ReportError(int code, string description);
		void OnStreamHeader(string text);
		void OnXmlElement(string xml);
		void OnStreamClosed(string text);
	}
}
