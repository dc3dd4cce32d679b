using System;
using System.Globalization;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// One XMPP file transfer (direction 0 sending, 1 receiving): its stanza and session ids, the
	/// file's name, date and size, the bytes moved so far and the in-band block sequence. The data
	/// comes from or goes to a local file, or to a stream the owner gave (Stream).
	/// </summary>
	internal sealed class FileTransfer
	{
		public readonly int Direction;
		public string IqId = "";
		public string SessionId = "";
		public string FileName = "";
		public string Date = "";
		public long Size;
		public long Transferred;
		public int Sequence;
		public bool IsOpen;
		public ContentStream Stream;
		private FileStream file;
		private string filePath;

		public FileTransfer(int direction)
		{
			Direction = direction;
		}

		/// <summary>Opens the data to send: the local file if named, else the given stream.</summary>
		public void OpenForRead(string localFile, ContentStream sendStream, string sendName)
		{
			if (!string.IsNullOrEmpty(localFile))
			{
				file = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.Read);
				FileName = string.IsNullOrEmpty(sendName) ? Path.GetFileName(localFile) : sendName;
				Size = file.Length;
				Date = File.GetLastWriteTimeUtc(localFile).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
			}
			else
			{
				Stream = sendStream;
				FileName = sendName ?? "";
				Size = sendStream.Available();
			}
		}

		/// <summary>Opens the destination: the given stream, or the file in the directory (an existing file only with overwrite).</summary>
		public void OpenForWrite(string directory, ContentStream receiveStream, bool overwrite)
		{
			if (receiveStream != null)
			{
				Stream = receiveStream;
				return;
			}
			filePath = Path.Combine(directory ?? "", Path.GetFileName(FileName));
			if (File.Exists(filePath) && !overwrite)
				throw new ArchiveException(611, "Cannot receive file: '" + filePath + "' already exists.");
			try
			{
				file = new FileStream(filePath, FileMode.Create, FileAccess.Write);
			}
			catch (IOException e)
			{
				throw new ArchiveException(611, "Cannot receive file: " + e.Message);
			}
		}

		public int Read(byte[] buffer)
		{
			int read = file != null ? file.Read(buffer, 0, buffer.Length) : Stream.Read(buffer, 0, buffer.Length);
			if (read > 0) Transferred += read;
			return read;
		}

		public void Write(byte[] data)
		{
			if (file != null) file.Write(data, 0, data.Length);
			else Stream.Write(data, 0, data.Length);
			Transferred += data.Length;
		}

		public int GetPercentDone()
		{
			return GetPercentDone(Transferred);
		}

		public int GetPercentDone(long transferred)
		{
			return Size > 0 ? (int)Math.Min(100L, transferred * 100L / Size) : 0;
		}

		/// <summary>Closes the local file; a stream given by the owner is flushed and left open.</summary>
		public void Close(object context)
		{
			if (file != null)
			{
				FileStream f = file;
				file = null;
				f.Dispose();
			}
			else if (Stream != null && Direction == 1)
			{
				Stream.Flush();
			}
		}

		/// <summary>Closes like Close and removes a partly received local file.</summary>
		public void Cancel(object context)
		{
			bool partial = file != null && Direction == 1;
			try
			{
				Close(context);
			}
			catch (IOException)
			{
			}
			if (partial && filePath != null && File.Exists(filePath)) File.Delete(filePath);
		}
	}
}
