namespace SapHana.Metadata
{
	/// <summary>
	/// Events of an EDI translation: Tk error, To schema request, j validation error, cY/cM
	/// interchange start and end, cj/Mj group start and end, Ma/MY transaction start and end, Nb/Nx
	/// loop start and end, MM a segment.
	/// </summary>
	internal interface IEdiListener
	{
		void Tk(int code, string message);

		void To(string schemaId, string version);

		void j(int code, string message, int position, string segmentId, string elementPosition, string componentPosition, string text, int elementIndex);

		void cY(string tag, string controlNumber, string fullSegment);

		void cj(string tag, string controlNumber, string fullSegment);

		void Ma(string tag, string controlNumber, string code, string fullSegment);

		void Nb(string name);

		void Nx();

		void MY(string tag, string controlNumber, int count, string fullSegment);

		void Mj(string tag, string controlNumber, int count, string fullSegment);

		void cM(string tag, string controlNumber, string fullSegment);

		void MM(string tag, string name, string value, string fullSegment);
	}
}
