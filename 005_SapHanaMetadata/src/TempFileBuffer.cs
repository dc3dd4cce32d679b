/*
 * A byte buffer that coders write into and then read back, acting as both input and output stream
 * for FolderDecoder's bindings. With a nonempty temp path it stores data in a temp file created on
 * first use; otherwise it grows an in-memory buffer. Writes add to writtenCount and a running
 * CRC-32, and reads move readPosition forward from the start. Close ends use of the file or memory
 * and rewinds, and the read and write views are cached wrappers around this object.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	internal sealed class TempFileBuffer:  IInputStream , IOutputStream
	{
		private long writtenCount;
		private long readPosition;
		private ByteBuffer memory;
		private FileAccessor tempFile;
		private FileHandle tempFileHandle;
		/// <summary>
		/// When positive, this value is reported as the length in place of writtenCount;
		/// FolderDecoder sets it from the folder's unpack sizes.
		/// </summary>
		private long reportedLength;
		private FileHandle tempDirectory;
		private bool useTempFile;
		private BufferReadStream readStream;
		private BufferWriteStream writeStream;
		private Crc32 crc = new Crc32();
		public TempFileBuffer(string tempPath)
		{
			if (tempPath != null && tempPath.Length > 0)
			{
				this.tempDirectory = new FileHandle(tempPath);
				this.useTempFile = true;
			}
			else
			{
				this.memory = new ByteBuffer();
				this.useTempFile = false;
			}
		}
		/// <summary>
		/// Creates the temp file on the first call, and only in file mode; in memory mode it
		/// returns null.
		/// </summary>
		public FileAccessor GetTempStream()
		{
			if (this.useTempFile && this.tempFile == null)
			{
				this.tempFile = this.CreateTempFile(this.tempDirectory);
			}
			return this.tempFile;
		}
		private FileAccessor CreateTempFile(FileHandle directory)
		{
			try
			{
				this.tempFileHandle = FileHandle.D("sevenzTemp", "tmpfile", directory);
				return new FileAccessor(this.tempFileHandle, "rw");
			}
			catch (IOException ex)
			{
				throw new ArchiveException(ex);
			}
		}
		public int Read(byte[] buffer, int offset, int count)
		{
			long num = -1L;
			if (this.useTempFile)
			{
				try
				{
					// Before the first read, at position 0, the file is set to offset 0 so reading
					// starts from the first byte written.
					if (this.readPosition <= 0L)
					{
						this.GetTempStream().u(0L);
					}
					num = this.GetTempStream().A(buffer, offset, count);
				}
				catch (IOException ex)
				{
					throw new ArchiveException(ex);
				}
			}
			else
			{
				// In memory mode, up to count bytes from readPosition are copied out. When nothing
				// remains, num stays -1 and Read returns 0.
				long num2 = this.memory.u() - this.readPosition;
				if (num2 > 0L)
				{
					num = System.Math.Min(num2, count);
					if (num > 0L)
					{
						byte[] array = this.memory.H((int)this.readPosition, (int)(this.readPosition + num));
						for (int i = 0; i < num; i++)
						{
							buffer[offset + i] = array[i];
						}
					}
				}
			}
			if (num > 0L)
			{
				this.readPosition += num;
			}
			// A negative count, meaning no data, is reported as 0 bytes.
			if (num < 0L)
			{
				return 0;
			}
			return (int)num;
		}
		public void Write(byte[] buffer, int offset, int count)
		{
			if (this.useTempFile)
			{
				try
				{
					this.GetTempStream().e(buffer, offset, count);
				}
				catch (IOException ex)
				{
					throw new ArchiveException(ex);
				}
			}
			else
			{
				try
				{
					// Any failure while growing memory is reported as error 153, which asks for a
					// temp path.
					this.memory.J(buffer, offset, offset + count);
				}
				catch (System.Exception)
				{
					throw new ArchiveException(153, "Out of memory, please set TempPath config.");
				}
			}
			// The count and CRC are updated only after the bytes are stored, and they cover
			// exactly those bytes.
			this.writtenCount += count;
			this.crc.i(buffer, (uint)offset, (uint)count);
		}
		public long GetWrittenCount()
		{
			return this.writtenCount;
		}
		public int GetChecksum()
		{
			return (int)this.crc.q();
		}
		/// <summary>
		/// Clearing tempFile means the next GetTempStream creates a new file. readPosition goes
		/// back to 0, so a later Read starts at the beginning.
		/// </summary>
		public void Close()
		{
			if (this.tempFile != null)
			{
				try
				{
					this.tempFile.G();
					this.tempFile = null;
					this.tempFileHandle.J();
					this.tempFileHandle = null;
				}
				catch (IOException ex)
				{
					throw new ArchiveException(ex);
				}
			}
			if (this.memory != null)
			{
				this.memory.i();
			}
			this.readPosition = 0L;
		}
		/// <summary>
		/// A reported length of zero or less falls back to the number of bytes written so far.
		/// </summary>
		public long GetLength()
		{
			if (this.reportedLength > 0L)
			{
				return this.reportedLength;
			}
			return this.writtenCount;
		}
		public void SetReportedLength(long length)
		{
			this.reportedLength = length;
		}
		/// <summary>
		/// Only memory mode has a buffer to return; file mode throws.
		/// </summary>
		public byte[] GetBuffer()
		{
			if (this.useTempFile)
			{
				throw new ArchiveException("Not to support get buffer when it uses temp file.");
			}
			return this.memory.B();
		}
		/// <summary>
		/// The view is created once and reused, so all read views from one buffer are the same
		/// object.
		/// </summary>
		public ContentStream AsReadStream()
		{
			if (this.readStream == null)
			{
				this.readStream = new BufferReadStream(this);
			}
			return (ContentStream)(Stream)this.readStream;
		}
		public ContentStream AsWriteStream()
		{
			if (this.writeStream == null)
			{
				this.writeStream = new BufferWriteStream(this);
			}
			return (ContentStream)(Stream)this.writeStream;
		}
		public long GetReadPosition()
		{
			return this.readPosition;
		}
		public void Flush()
		{
		}
	}
}
