namespace SapHana.Metadata
{
	/// <summary>Receives what the Kerberos support reports: errors, messages at a level and warnings.</summary>
	internal interface IKerberosLogger
	{
		void LogError(int code, string message);

		void LogMessage(int level, string message, string source);

		void LogWarning(int code, string message);
	}
}
