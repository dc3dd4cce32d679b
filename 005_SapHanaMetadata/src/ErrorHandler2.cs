namespace SapHana.Metadata
{
	/// <summary>Receives the errors the XML writer reports (jd: code and message).</summary>
	internal interface ErrorHandler2
	{
		void jd(int code, string message);
	}
}
