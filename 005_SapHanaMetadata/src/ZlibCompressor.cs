using System;
using System.IO;
using System.IO.Compression;

namespace SapHana.Metadata
{
	/// <summary>
	/// A zlib stream in both directions for a compressed connection (XMPP stream compression, FTP
	/// MODE Z). Outgoing blocks are compressed and sync-flushed so each can be sent at once
	/// (Process(data), K); incoming blocks are inflated as they arrive, whatever their boundaries
	/// (Process(data, offset, count), P). G sets the compression level (0-9) before first use;
	/// Close/H ends both streams.
	/// </summary>
	internal sealed class ZlibCompressor
	{
		private int level = 6;
		private MemoryStream deflated;
		private ZLibStream deflater;
		private InputQueue pending;
		private ZLibStream inflater;

		public void G(int compressionLevel)
		{
			level = compressionLevel;
		}

		public byte[] Process(byte[] data)
		{
			return K(data, 0, data.Length);
		}

		public byte[] Process(byte[] data, int offset, int count)
		{
			return P(data, offset, count);
		}

		public byte[] K(byte[] data, int offset, int count)
		{
			if (deflater == null)
			{
				deflated = new MemoryStream();
				CompressionLevel mode = level <= 0 ? CompressionLevel.NoCompression : level >= 7 ? CompressionLevel.SmallestSize : level <= 3 ? CompressionLevel.Fastest : CompressionLevel.Optimal;
				deflater = new ZLibStream(deflated, mode, true);
			}
			deflater.Write(data, offset, count);
			deflater.Flush();
			byte[] output = deflated.ToArray();
			deflated.SetLength(0);
			return output;
		}

		public byte[] P(byte[] data, int offset, int count)
		{
			if (inflater == null)
			{
				pending = new InputQueue();
				inflater = new ZLibStream(pending, CompressionMode.Decompress, true);
			}
			pending.Append(data, offset, count);
			MemoryStream output = new MemoryStream();
			byte[] chunk = new byte[8192];
			int read;
			while ((read = inflater.Read(chunk, 0, chunk.Length)) > 0) output.Write(chunk, 0, read);
			return output.ToArray();
		}

		public void Close()
		{
			H();
		}

		public void H()
		{
			if (deflater != null) deflater.Dispose();
			if (inflater != null) inflater.Dispose();
			deflater = null;
			inflater = null;
			deflated = null;
			pending = null;
		}

		/// <summary>Compressed input received so far and not yet inflated; reads end (0) when it runs out.</summary>
		private sealed class InputQueue : Stream
		{
			private byte[] data = new byte[0];
			private int position;

			public void Append(byte[] bytes, int offset, int count)
			{
				byte[] joined = new byte[data.Length - position + count];
				Buffer.BlockCopy(data, position, joined, 0, data.Length - position);
				Buffer.BlockCopy(bytes, offset, joined, data.Length - position, count);
				data = joined;
				position = 0;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int n = Math.Min(count, data.Length - position);
				Buffer.BlockCopy(data, position, buffer, offset, n);
				position += n;
				return n;
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { return data.Length; } }
			public override long Position { get { return position; } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		}
	}
}
