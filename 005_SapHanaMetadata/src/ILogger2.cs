namespace SapHana.Metadata
{
	/// <summary>
	/// Logger of the message-signing and logging streams: rw is its verbosity level, rp whether it
	/// is on, So writes a message, jS writes a block of bytes under a label.
	/// </summary>
	internal interface ILogger2
	{
		int rw();

		bool rp();

		void So(int level, string message, string category);

		void jS(string label, byte[] data, int offset, int count);
	}
}
