namespace SapHana.Metadata
{
	/// <summary>
	/// The events of the OpenPGP processing of a secure exchange, under the names the secure EDI
	/// handler implements them with.
	/// </summary>
	internal interface IPgpEventListener
	{
		void ReportError(int code, string description);

		void LogEntry(string message);

		void LogWithArgs(string user, string keyId, string[] result);

		void LogWarning(string keyId, string keyAlgorithm);

		void LogError(string keyId, string hashAlgorithm, string keyAlgorithm);

		void LogElement(string keyId, int result);

		void LogRepeats(long position, int percent, int kind, bool[] flags);
	}
}
