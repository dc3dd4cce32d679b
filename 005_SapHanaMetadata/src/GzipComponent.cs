using System.IO;
using System.IO.Compression;

namespace SapHana.Metadata
{
	/// <summary>
	/// Decompresses a gzip stream (VY) into a file (SetResultFileName): PrepareInput opens the
	/// gzip data, ExtractArchive writes the file, reporting the bytes written and the percent of the
	/// input read to the events; CloseAll stops it.
	/// </summary>
	internal sealed class GzipComponent : ComponentBase
	{
		private readonly IProgressSink events;
		private string resultFile = "";
		private Stream decoded;
		private long inputTotal;

		public GzipComponent(IProgressSink events, object owner) : base(owner)
		{
			this.events = events;
		}

		public void VY(ContentStream input)
		{
			her = input;
		}

		public void SetResultFileName(string path)
		{
			resultFile = path ?? "";
		}

		public void PrepareInput()
		{
			if (her == null)
			{
				i(119, "No gzip input was given.");
			}
			inputTotal = her.Available();
			decoded = new GZipStream(new Decompressor.SourceStream(her), CompressionMode.Decompress);
		}

		public void ExtractArchive()
		{
			if (decoded == null)
			{
				PrepareInput();
			}
			hen = false;
			long done = 0L;
			try
			{
				using (FileStream file = new FileStream(resultFile, FileMode.Create, FileAccess.Write))
				{
					byte[] buffer = new byte[hev];
					int read;
					while (!hen && (read = decoded.Read(buffer, 0, buffer.Length)) > 0)
					{
						file.Write(buffer, 0, read);
						done += read;
						int percent = inputTotal > 0 ? (int)((inputTotal - her.Available()) * 100L / inputTotal) : 0;
						if (events != null)
						{
							events.ReportProgress(null, resultFile, done, percent);
						}
					}
				}
			}
			catch (InvalidDataException ex)
			{
				throw new ArchiveException(ex, 104, "The gzip data is invalid.");
			}
			finally
			{
				decoded.Dispose();
				decoded = null;
			}
		}
	}
}
