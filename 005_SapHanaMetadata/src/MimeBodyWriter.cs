using System;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// The MIME entity that is signed: reading gives the headers and then the content of the input,
	/// hashed on the way with the digest algorithm (1 SHA-1, 2 MD5, 4 SHA-256, 5 SHA-384, 6
	/// SHA-512; 0 none). P and m give the digest once everything was read (the MIC); u adds header
	/// lines before the headers given.
	/// </summary>
	internal sealed class MimeBodyWriter : ContentStream {
		private readonly ContentStream input;
		private string headers;
		private readonly IncrementalHash hash;
		private byte[] pending;
		private int position;
		private bool started;
		private bool ended;
		private byte[] digest;

		public MimeBodyWriter(ContentStream input, string headers, int digestId) {
			this.input = input;
			this.headers = headers ?? "";
			hash = digestId == 0 ? null : IncrementalHash.CreateHash(DetachedSignatureStream.HashName(digestId));
		}

		public void u(string first, string second, string third, string fourth) {
			StringBuilder lines = new StringBuilder();
			foreach (string line in new[] { first, second, third, fourth }) {
				if (!string.IsNullOrEmpty(line)) {
					lines.Append(line.TrimEnd('\r', '\n')).Append("\r\n");
				}
			}
			headers = lines + headers;
		}

		private bool Fill() {
			while ((pending == null || position >= pending.Length) && !ended) {
				position = 0;
				if (!started) {
					started = true;
					pending = Encoding.UTF8.GetBytes(headers);
				} else {
					byte[] buffer = new byte[65536];
					int n = input.Read(buffer, 0, buffer.Length);
					if (n <= 0) {
						ended = true;
						pending = null;
						break;
					}
					pending = StringUtil2.subArray(buffer, 0, n);
				}
				if (hash != null) {
					hash.AppendData(pending);
				}
			}
			return pending != null && position < pending.Length;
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

		/// <summary>The digest of everything read; null without a digest algorithm or before the end.</summary>
		public byte[] P() {
			if (digest == null && ended && hash != null) {
				digest = hash.GetHashAndReset();
			}
			return digest;
		}

		public byte[] m() { return P(); }

		public override void Close() { input.Close(); }
	}
}
