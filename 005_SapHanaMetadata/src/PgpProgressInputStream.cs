/*
 * Pulls data on demand from the handler's read-progress event. Fill keeps asking until the current
 * piece has unread bytes; an empty piece sets ended for good. After that, Read and ReadByte return
 * -1, and Close sets the same flag.
 */
using System;

namespace SapHana.Metadata {
	/// <summary>Input taken from the progress event: each refill asks the handler for the next piece; an empty piece ends it.</summary>
	internal sealed class PgpProgressInputStream : ContentStream {
		private readonly IPgpHandler handler;
		private byte[] piece = new byte[0];
		private int position;
		private bool ended;

		public PgpProgressInputStream(IPgpHandler handler) {
			this.handler = handler;
		}

		private bool Fill() {
			while (position >= piece.Length && !ended) {
				TextBuffer data = new TextBuffer();
				handler.OnReadProgress(data);
				piece = data.q();
				position = 0;
				ended = piece.Length == 0;
			}
			return position < piece.Length;
		}

		public override int Available() { return piece.Length - position; }

		public override int ReadByte() { return Fill() ? piece[position++] : -1; }

		public override int Read(byte[] array, int offset, int length) {
			if (!Fill()) {
				return -1;
			}
			// A read never spans pieces: asking for 100 bytes with 30 left in the piece returns
			// 30, and the next call fetches a new piece.
			int n = Math.Min(length, piece.Length - position);
			Array.Copy(piece, position, array, offset, n);
			position += n;
			return n;
		}

		public override void Close() {
			ended = true;
		}
	}
}
