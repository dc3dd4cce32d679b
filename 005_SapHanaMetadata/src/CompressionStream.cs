/*
 * Wraps another content stream and, on the first read, gathers the headers text followed by all of
 * the input into a zlib-compressed buffer, then wraps that in DER layers and serves the resulting
 * bytes. Nothing is produced until ReadByte or Read calls Fill, so Available reports 0 before the
 * first read. After that, pending holds the whole encoded result and position is the read cursor
 * into it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// Reads the headers and the input as CMS CompressedData (RFC 3274, zlib), encoded when first
	/// read.
	/// </summary>
	internal sealed class CompressionStream : ContentStream {
		private readonly ContentStream input;
		private readonly string headers;
		private readonly ILogger2 logger;
		private byte[] pending;
		private int position;

		public CompressionStream(ContentStream input, string headers, ILogger2 logger) {
			this.input = input;
			this.headers = headers ?? "";
			this.logger = logger;
		}

		private bool Fill() {
			if (pending == null) {
				MemoryStream compressed = new MemoryStream();
				long size = 0;
				// leaveOpen is true so that compressed can still report its Length for the log
				// message after the zlib stream is disposed. The using block must close before
				// ToArray so that the final zlib block is written.
				using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true)) {
					byte[] head = Encoding.UTF8.GetBytes(headers);
					zlib.Write(head, 0, head.Length);
					byte[] buffer = new byte[65536];
					int n;
					while ((n = input.Read(buffer, 0, buffer.Length)) > 0) {
						zlib.Write(buffer, 0, n);
						size += n;
					}
				}
				byte[] algorithm = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.9.16.3.8"));
				byte[] content = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.7.1"), ContentInfoBuilder.Der(0xA0, ContentInfoBuilder.Der(0x04, compressed.ToArray())));
				// The version INTEGER 0 comes first, then the algorithm SEQUENCE, then the content
				// SEQUENCE; 0x30 is a SEQUENCE tag, 0xA0 an explicit [0] tag and 0x04 an OCTET
				// STRING tag.
				byte[] compressedData = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Der(0x02, new byte[] { 0 }), algorithm, content);
				pending = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.9.16.1.9"), ContentInfoBuilder.Der(0xA0, compressedData));
				if (logger != null && logger.rp() && logger.rw() >= 2) {
					logger.So(2, "Compressed " + size + " bytes to " + compressed.Length + " bytes", "COMPRESS");
				}
			}
			// Once every encoded byte has been handed out, this returns false, so ReadByte gives
			// -1 and Read gives 0.
			return position < pending.Length;
		}

		public override int Available() { return pending == null ? 0 : pending.Length - position; }

		public override int ReadByte() { return Fill() ? pending[position++] : -1; }

		public override int Read(byte[] array, int offset, int length) {
			if (!Fill()) {
				return 0;
			}
			int n = Math.Min(length, pending.Length - position);
			Array.Copy(pending, position, array, offset, n);
			position += n;
			return n;
		}

		/// <summary>
		/// Only the wrapped input is closed; the encoded buffer stays in memory.
		/// </summary>
		public override void Close() { input.Close(); }
	}
}
