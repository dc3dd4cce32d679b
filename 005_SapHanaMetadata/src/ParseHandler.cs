namespace SapHana.Metadata
{
	/// <summary>
	/// Receives the events of XmlParser: text (aMh), whitespace (aSa), entities (oV; value[0] may be
	/// replaced), start and end tags (ch, cV), namespace declarations and their end (oZ, aSb), the
	/// XML declaration (aSj), comments (aMZ), marked sections (oh), DOCTYPE (aSY) and errors (oE).
	/// </summary>
	internal interface ParseHandler
	{
		void aMh(string text);
		void aSa(string whitespace);
		void oV(string entity, string[] value);
		void ch(string namespaceUri, string localName, string qualifiedName, bool empty);
		void cV(string namespaceUri, string localName, string qualifiedName, bool empty);
		void oZ(string prefix, string namespaceUri);
		void aSb(string namespaceUri);
		void aSj(string declaration);
		void aMZ(string comment);
		void oh(string name, string content);
		void aSY(string doctype);
		void oE(int code, string message);
	}
}
