using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The output of a script: bytes written (L) go on to the inner output and, while a cache file
	/// is being recorded, into it as well; A commits the recorded cache file.
	/// </summary>
	internal sealed class CacheWriter : Stream
	{
		private readonly Stream inner;
		private readonly CacheFile cacheFile;
		private Stream recording;

		public CacheWriter(Stream inner, CacheFile cacheFile, ExecutionContext context)
		{
			this.inner = inner;
			this.cacheFile = cacheFile;
			this.recording = cacheFile == null ? null : cacheFile.OpenForRecording();
		}

		public void L(byte[] buffer, int offset, int count)
		{
			this.Write(buffer, offset, count);
		}

		/// <summary>Closes the recording and makes it the cache file.</summary>
		public void A()
		{
			if (this.recording == null)
			{
				return;
			}
			this.recording.Dispose();
			this.recording = null;
			this.cacheFile.Commit();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (this.inner != null)
			{
				this.inner.Write(buffer, offset, count);
			}
			if (this.recording != null)
			{
				this.recording.Write(buffer, offset, count);
			}
		}

		public override void Flush()
		{
			if (this.inner != null)
			{
				this.inner.Flush();
			}
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
