namespace SapHana.Metadata
{
	/// <summary>Receives the structure of a parsed configuration file: sections, tags and values.</summary>
	internal interface ParserListener
	{
		void OpenSection(string name);
		void CloseSection();
		void PushSectionName(string name);
		void AddRelation(string value);
	}
}
