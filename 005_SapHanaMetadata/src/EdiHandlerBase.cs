namespace SapHana.Metadata
{
	/// <summary>
	/// The callbacks of an EDI parse, named after the parser's calls: the interchange, group
	/// (OnControlSegment/OnDataSegment) and transaction (OnGroupHeader/OnGroupTrailer) envelopes,
	/// loop entry and exit, each body segment (AcceptSegment) and the request for the schema of a
	/// transaction set (StartSchemaMatch).
	/// </summary>
	internal interface EdiHandlerBase
	{
		void OnInterchangeHeader(EdiSegment segment);

		void OnInterchangeTrailer(EdiSegment segment);

		void OnControlSegment(EdiSegment segment);

		void OnDataSegment(EdiSegment segment);

		void OnGroupHeader(EdiSegment segment);

		void OnGroupTrailer(EdiSegment segment);

		void OnPendingTag(string tag);

		void OnLoopExit();

		void AcceptSegment(EdiSegment segment);

		void StartSchemaMatch(FieldWriterBase writer, string name);
	}
}
