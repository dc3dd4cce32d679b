namespace SapHana.Metadata
{
	/// <summary>
	/// Receives the markup events of an XmlDomParser parser: start and end tags (the tag's attributes are
	/// read from the parser meanwhile), text (hd), comments (hE), white space (hV), errors (xh), an
	/// entity to resolve (xZ, value[0] may be set), processing instructions (hh), CDATA sections
	/// (hZ), the DOCTYPE (Zb), namespace declarations (Ib) and the attributes of the XML
	/// declaration (Ia).
	/// </summary>
	internal interface IXmlDomParserHandler
	{
		void HandleStartTag(string uri, string name, string qName, bool isEmpty);

		void SE(string uri, string name, string qName, bool isEmpty);

		void hd(string text);

		void hE(string text);

		void hV(string text);

		void xh(int code, string text);

		void xZ(string text, string[] values);

		void hh(string text);

		void hZ(string text);

		void Zb(string text);

		void Ib(string name, string value);

		void Ia(string name, string value);
	}
}
