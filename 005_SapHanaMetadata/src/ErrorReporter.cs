namespace SapHana.Metadata
{
	/// <summary>
	/// Receives the validation errors of a parse: code, message, segment position and tag, rule,
	/// category and detail codes, element position and the source line and column.
	/// </summary>
	internal interface ErrorReporter
	{
		void l(int code, string message, int position, string segmentId, string ruleCode, string category, string detail, int elementIndex, int line, int column);
	}
}
