/*
 * Wraps the source ContentStream in the framework's ZLibStream on the first Read and returns
 * decoded bytes; corrupt input is rethrown as ArchiveException code 104 instead of
 * InvalidDataException.
 */
using System.IO;
using System.IO.Compression;

namespace SapHana.Metadata {
	/// <summary>Reads the decoded bytes of zlib data (RFC 1950) with the framework's ZLibStream.</summary>
	internal sealed class ZlibStream : ContentStream {
		private readonly ContentStream source;
		private Stream decoded;

		public ZlibStream(ContentStream source) {
			this.source = source;
		}

		public override int Read(byte[] array, int offset, int length) {
			if (decoded == null) {
				decoded = new ZLibStream(new Decompressor.SourceStream(source), CompressionMode.Decompress);
			}
			try {
				return decoded.Read(array, offset, length);
			} catch (InvalidDataException ex) {
				throw new ArchiveException(ex, 104, "Error decoding data.");
			}
		}

		/// <summary>
		/// Once reading has started only the decoder is disposed; the source is closed directly
		/// only when nothing was read.
		/// </summary>
		public override void Close() {
			if (decoded != null) {
				decoded.Dispose();
				decoded = null;
			} else {
				source.Close();
			}
		}
	}
}
