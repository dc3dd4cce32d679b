namespace SapHana.Metadata
{
	/// <summary>
	/// Receives the events of MarkupParser: text (aMM), whitespace (aMQ), entities (ow; value[0] may
	/// be replaced), start and end tags (cr, cU), namespace declarations and their end (ox, aMc), the
	/// XML declaration (aMT), comments (aMS), marked sections (of), DOCTYPE (aMl) and errors (op).
	/// </summary>
	internal interface MarkupEventSink
	{
		void aMM(string text);
		void aMQ(string whitespace);
		void ow(string entity, string[] value);
		void cr(string namespaceUri, string localName, string qualifiedName, bool empty);
		void cU(string namespaceUri, string localName, string qualifiedName, bool empty);
		void ox(string prefix, string namespaceUri);
		void aMc(string namespaceUri);
		void aMT(string declaration);
		void aMS(string comment);
		void of(string name, string content);
		void aMl(string doctype);
		void op(int code, string message);
	}
}
