using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SapHana.Metadata
{
	/// <summary>
	/// Compression of HTTP content. Requests: q/i turn gzip compression of the request body on, s
	/// compresses the post data and stream into the stream G gives. Responses: P names the
	/// Content-Encoding ("gzip" or "deflate"), X tells which one is in use, H feeds received
	/// bytes and gives false when they cannot be decoded, i and B give the decoded bytes and y
	/// their count. W forgets the current body. O/K is kept for the platform-deflate setting.
	/// </summary>
	internal sealed class RequestCompressor
	{
		private bool compressRequests;
		private bool usePlatformDeflate = true;
		private ContentStream compressed;
		private string responseEncoding;
		private FeedStream feed;
		private Stream decoder;
		private byte[] output = new byte[0];

		public bool q()
		{
			return compressRequests;
		}

		public void i(bool value)
		{
			compressRequests = value;
		}

		public bool O()
		{
			return usePlatformDeflate;
		}

		public void K(bool value)
		{
			usePlatformDeflate = value;
		}

		public void W()
		{
			compressed = null;
			responseEncoding = null;
			decoder = null;
			feed = null;
			output = new byte[0];
		}

		public void s(byte[] postData, ContentStream source, bool chunked)
		{
			MemoryStream target = new MemoryStream();
			using (GZipStream gzip = new GZipStream(target, CompressionLevel.Optimal, true))
			{
				if (postData != null && postData.Length > 0)
				{
					gzip.Write(postData, 0, postData.Length);
				}
				if (source != null)
				{
					source.CopyTo(gzip);
				}
			}
			compressed = new ByteArrayInputStream(target.ToArray());
		}

		public ContentStream G()
		{
			return compressed;
		}

		public void P(string encoding)
		{
			responseEncoding = encoding;
			feed = new FeedStream();
			decoder = encoding == "gzip" ? new GZipStream(feed, CompressionMode.Decompress) : new ZLibStream(feed, CompressionMode.Decompress);
		}

		public string X()
		{
			return responseEncoding;
		}

		public bool H(byte[] data, int offset, int count)
		{
			feed.Add(data, offset, count);
			MemoryStream result = new MemoryStream();
			byte[] buffer = new byte[16384];
			try
			{
				int read;
				while ((read = decoder.Read(buffer, 0, buffer.Length)) > 0)
				{
					result.Write(buffer, 0, read);
				}
			}
			catch (InvalidDataException)
			{
				output = new byte[0];
				return false;
			}
			output = result.ToArray();
			return true;
		}

		public byte[] i()
		{
			return output;
		}

		public int y()
		{
			return output.Length;
		}

		public byte[] B()
		{
			return (byte[])output.Clone();
		}

		/// <summary>Hands the decoder the bytes received so far and reports the end when they are used up.</summary>
		private sealed class FeedStream : Stream
		{
			private readonly Queue<byte> pending = new Queue<byte>();

			public void Add(byte[] data, int offset, int count)
			{
				for (int index = 0; index < count; index++)
				{
					pending.Enqueue(data[offset + index]);
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int read = 0;
				while (read < count && pending.Count > 0)
				{
					buffer[offset + read++] = pending.Dequeue();
				}
				return read;
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}
	}
}
