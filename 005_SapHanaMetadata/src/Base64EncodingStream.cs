/*
 * Encodes the wrapped stream as base64 while it is read. Fill reads input in blocks of 57 KiB and
 * encodes each 57-byte group as one 76-character line ending in CRLF. ReadByte and Read hand out
 * that text until the input runs out.
 */
using System;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>Reads the input as base64 text in lines of 76 characters ending in CRLF.</summary>
	internal sealed class Base64EncodingStream : ContentStream {
		private readonly ContentStream input;
		private byte[] pending;
		private int position;
		private bool ended;

		public Base64EncodingStream(ContentStream input) {
			this.input = input;
		}

		private bool Fill() {
			// A block shorter than the buffer marks the end. Input that is an exact multiple of
			// the block size ends with one empty block, which leaves nothing pending.
			while ((pending == null || position >= pending.Length) && !ended) {
				byte[] buffer = new byte[57 * 1024];
				int total = 0;
				int n;
				while (total < buffer.Length && (n = input.Read(buffer, total, buffer.Length - total)) > 0) {
					total += n;
				}
				ended = total < buffer.Length;
				StringBuilder text = new StringBuilder();
				for (int start = 0; start < total; start += 57) {
					text.Append(Convert.ToBase64String(buffer, start, Math.Min(57, total - start))).Append("\r\n");
				}
				pending = Encoding.ASCII.GetBytes(text.ToString());
				position = 0;
			}
			return pending != null && position < pending.Length;
		}

		/// <summary>
		/// Counts only text already encoded, not input still unread.
		/// </summary>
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

		public override void Close() { input.Close(); }
	}
}
