/*
 * Implemented by the owner of an FTP session, which calls these methods as the session logs,
 * transfers data, lists directories and meets errors.
 */
namespace SapHana.Metadata
{
	/// <summary>Events an FTP session reports to its owner.</summary>
	internal interface FtpEventSink
	{
		void OnLog(string text, int level, string module);
		void OnEndTransfer(int direction);
		void OnTransfer(int direction, long transferred, int percentDone, byte[] text);
		void OnStartTransfer(int direction);
		void OnError(int code, string message);
		void OnPITrail(int direction, string message);
		void OnDirList(string line, string name, bool isDir, long size, string date);
	}
}
