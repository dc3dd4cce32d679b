namespace SapHana.Metadata
{
	/// <summary>
	/// Events of an EDI read: Tx error, TI schema request, Y validation error, SZ/ca interchange
	/// start and end, cb/jZ group start and end, jV/jh transaction start and end, rZ/Nf loop start
	/// and end, Mb a segment.
	/// </summary>
	internal interface IEdiListener2
	{
		void Tx(int code, string message);

		void TI(string transactionType, string location);

		void Y(int code, string message, int position, string segmentId, string loopId, string errorType, string errorCode, int elementIndex);

		void SZ(string tag, string controlNumber, string rawText);

		void cb(string tag, string controlNumber, string rawText);

		void jV(string tag, string controlNumber, string code, string rawText);

		void rZ(string name);

		void Nf();

		void jh(string tag, string controlNumber, int count, string rawText);

		void jZ(string tag, string controlNumber, int count, string rawText);

		void ca(string tag, string controlNumber, string rawText);

		void Mb(string tag, string name, string value, string rawText);
	}
}
