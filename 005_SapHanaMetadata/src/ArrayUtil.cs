using System;
using System.IO;
using System.Text;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// Array copy, clock and stream helpers: F/Copy copy a range (overlap allowed), W is the time in
	/// milliseconds since 1970, UniqueSuffix a text that differs on each call, xT a reader over a
	/// ContentStream in the given encoding.
	/// </summary>
	internal static class ArrayUtil
	{
		private static long counter;

		public static void F(Array source, int sourceIndex, Array target, int targetIndex, int length) { Array.Copy(source, sourceIndex, target, targetIndex, length); }
		public static void Copy(Array source, int sourceIndex, Array target, int targetIndex, int length) { Array.Copy(source, sourceIndex, target, targetIndex, length); }
		public static long W() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
		public static string UniqueSuffix() { return W().ToString() + "_" + Interlocked.Increment(ref counter); }

		/// <summary>A reader over the stream; the encoding is an Encoding or its name (UTF-8 when empty).</summary>
		public static StreamReader xT(ContentStream input, object encoding)
		{
			Encoding chosen = encoding as Encoding;
			if (chosen == null)
			{
				string name = encoding as string;
				chosen = string.IsNullOrEmpty(name) ? Encoding.UTF8 : Encoding.GetEncoding(name);
			}
			return new StreamReader(new ContentStreamAdapter(input), chosen, false);
		}

		private sealed class ContentStreamAdapter : Stream
		{
			private readonly ContentStream input;

			public ContentStreamAdapter(ContentStream input) { this.input = input; }

			public override int Read(byte[] buffer, int offset, int count)
			{
				int read = this.input.Read(buffer, offset, count);
				return read < 0 ? 0 : read;
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		}
	}
}
