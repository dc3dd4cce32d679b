using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Decompresses a bzip2 stream (VY) into a file (H): B reads the bzip2 header, i writes the
	/// file, reporting the bytes written and the percent of the input read to the events;
	/// CloseAll stops it.
	/// </summary>
	internal sealed class Bzip2Writer : ComponentBase
	{
		private readonly IProgressSink events;
		private string resultFile = "";
		private Bzip2DecompressStream decoded;

		public Bzip2Writer(IProgressSink events, object owner) : base(owner)
		{
			this.events = events;
		}

		public void VY(ContentStream input)
		{
			her = input;
		}

		public void H(string path)
		{
			resultFile = path ?? "";
		}

		public void B()
		{
			if (her == null)
			{
				i(119, "No bzip2 input was given.");
			}
			decoded = new Bzip2DecompressStream(her);
			decoded.Reinitialize();
		}

		public void i()
		{
			if (decoded == null)
			{
				B();
			}
			hen = false;
			IDecodeSource source = decoded;
			long done = 0L;
			using (FileStream file = new FileStream(resultFile, FileMode.Create, FileAccess.Write))
			{
				byte[] buffer = new byte[hev];
				int read;
				while (!hen && (read = decoded.Read(buffer, 0, buffer.Length)) > 0)
				{
					file.Write(buffer, 0, read);
					done += read;
					long total = source.GetTotalLength();
					int percent = total > 0 ? (int)(source.GetBytesRead() * 100L / total) : 0;
					if (events != null)
					{
						events.ReportProgress(null, resultFile, done, percent);
					}
				}
			}
			decoded = null;
		}
	}
}
