using System;
using System.IO;

namespace SapHana.Metadata {
	/// <summary>
	/// A packet whose data can be streamed. Reading: a packet found by PacketUtilities.y in a
	/// container is attached to it (isDynamic) and its body is read through the length framing
	/// (readBytes/L, hasMoreInput, getCurrentLen); ProcessInput fills outputBuffer, which wx hands
	/// on. Writing: after K sets a sink (isWritingDynamic), wI collects data in outputBuffer,
	/// FlushFullBlocks and FlushFinal process it and writeOutput/i send it on in partial-length
	/// chunks (new format) or with an open length (old format); Nd ends the packet.
	/// The default steps copy data unchanged.
	/// </summary>
	internal abstract class BufferedPacketBase : PgpObjectBase, PgpPacketSink, PgpPacketContainer {
		protected internal const int BufferSize = 131072;
		private const int ChunkSize = 65536;
		protected internal byte[] outputBuffer = new byte[BufferSize];
		protected internal int outputPos;
		protected internal int outputLen;
		private PgpPacketSink sink;
		private bool headerWritten;
		private MemoryStream pendingBody = new MemoryStream();
		private PgpPacketContainer source;
		private long chunkLeft;
		private bool partial;
		private bool openLength;
		private int peeked = -1;
		private bool sourceEnded;
		private bool readEnded;

		protected bool isDynamic() { return source != null; }

		protected bool isWritingDynamic() { return sink != null; }

		public void K(PgpPacketSink target) { sink = target; }

		/// <summary>Attaches the packet to the container its body is read from and reads the leading fields.</summary>
		internal void Attach(PgpPacketContainer container, long length, bool partialLength, bool open) {
			source = container;
			chunkLeft = length;
			partial = partialLength;
			openLength = open;
			ReadBody();
		}

		internal override bool BodyInMemory() { return !isDynamic(); }

		internal override int ReadBodyBytes(byte[] buffer, int offset, int count) {
			if (!isDynamic()) {
				return base.ReadBodyBytes(buffer, offset, count);
			}
			int total = 0;
			while (total < count) {
				if (openLength) {
					int n = ReadSource(buffer, offset + total, count - total);
					if (n <= 0) {
						break;
					}
					total += n;
					continue;
				}
				if (chunkLeft == 0) {
					if (!partial) {
						break;
					}
					NextChunk();
					continue;
				}
				int read = ReadSource(buffer, offset + total, (int)Math.Min(count - total, chunkLeft));
				if (read <= 0) {
					throw new ArchiveException(108, "Unexpected end of packet data.");
				}
				chunkLeft -= read;
				total += read;
			}
			return total;
		}

		private int ReadSource(byte[] buffer, int offset, int count) {
			int start = 0;
			if (peeked >= 0) {
				buffer[offset] = (byte)peeked;
				peeked = -1;
				start = 1;
				if (count == 1) {
					return 1;
				}
			}
			if (sourceEnded) {
				return start;
			}
			byte[] temp = offset + start == 0 ? buffer : new byte[count - start];
			int n;
			do {
				n = source.wx(temp, count - start);
			} while (n == 0);
			if (n < 0) {
				sourceEnded = true;
				return start;
			}
			if (temp != buffer) {
				Array.Copy(temp, 0, buffer, offset + start, n);
			}
			return start + n;
		}

		private int ReadSourceByte() {
			byte[] one = new byte[1];
			if (ReadSource(one, 0, 1) < 1) {
				throw new ArchiveException(108, "Unexpected end of packet data.");
			}
			return one[0];
		}

		private void NextChunk() {
			int octet = ReadSourceByte();
			partial = false;
			if (octet < 192) {
				chunkLeft = octet;
			} else if (octet < 224) {
				chunkLeft = ((octet - 192) << 8) + ReadSourceByte() + 192;
			} else if (octet == 255) {
				chunkLeft = (long)ReadSourceByte() << 24 | (long)ReadSourceByte() << 16 | (long)ReadSourceByte() << 8 | (long)ReadSourceByte();
			} else {
				chunkLeft = 1L << (octet & 0x1F);
				partial = true;
			}
		}

		protected int readBytes(byte[] buffer, int count) { return ReadBodyBytes(buffer, 0, count); }

		public int L(byte[] buffer, int count) { return readBytes(buffer, count); }

		protected bool hasMoreInput() { return getCurrentLen() > 0; }

		/// <summary>How many body bytes are known to be left (0 once the body is used up).</summary>
		protected int getCurrentLen() {
			if (!isDynamic()) {
				return 0;
			}
			if (openLength) {
				if (peeked < 0 && !sourceEnded) {
					byte[] one = new byte[1];
					if (ReadSource(one, 0, 1) == 1) {
						peeked = one[0];
					}
				}
				return peeked >= 0 ? 1 : 0;
			}
			while (chunkLeft == 0 && partial) {
				NextChunk();
			}
			return (int)Math.Min(chunkLeft, int.MaxValue);
		}

		protected byte[] getBodyBytes() { return Body(); }

		protected int getDataLen() { return Body().Length; }

		/// <summary>Reads processed data: -1 once the body and the buffer are used up.</summary>
		public int wx(byte[] buffer, int count) {
			while (outputPos >= outputLen) {
				if (readEnded) {
					return -1;
				}
				bool last = !isDynamic() || !hasMoreInput();
				ProcessInput();
				if (last && outputPos >= outputLen) {
					readEnded = true;
				}
			}
			int n = Math.Min(count, outputLen - outputPos);
			Array.Copy(outputBuffer, outputPos, buffer, 0, n);
			outputPos += n;
			return n;
		}

		/// <summary>Reading starts again from what ProcessInput gives next.</summary>
		protected void Rewound() {
			readEnded = false;
			outputPos = outputLen = 0;
		}

		protected internal virtual void ProcessInput() {
			outputPos = 0;
			outputLen = Math.Max(0, readBytes(outputBuffer, BufferSize));
		}

		protected internal virtual void FlushFullBlocks() {
			writeOutput(outputBuffer, outputLen);
			outputLen = 0;
		}

		protected internal virtual void FlushFinal() {
		}

		public void wI(byte[] data, int count) {
			int done = 0;
			while (done < count) {
				int n = Math.Min(count - done, BufferSize - outputLen);
				Array.Copy(data, done, outputBuffer, outputLen, n);
				outputLen += n;
				done += n;
				if (outputLen >= BufferSize) {
					FlushFullBlocks();
				}
			}
		}

		public void Nd(bool close) {
			FlushFullBlocks();
			FlushFinal();
			EnsureHeader();
			if (GetFormatCode() == 1) {
				byte[] rest = pendingBody.ToArray();
				TextBuffer length = new TextBuffer();
				WriteLength(length, rest.Length);
				sink.wI(length.q(), length.u());
				sink.wI(rest, rest.Length);
			}
			pendingBody.SetLength(0);
			headerWritten = false;
			if (close) {
				sink.Nd(true);
			}
		}

		private void EnsureHeader() {
			if (headerWritten) {
				return;
			}
			headerWritten = true;
			TextBuffer header = new TextBuffer();
			header.F(GetFormatCode() == 1 ? 0xC0 | P() : 0x80 | P() << 2 | 3);
			sink.wI(header.q(), header.u());
			TextBuffer fields = new TextBuffer();
			WriteBody(fields);
			Send(fields.q(), fields.u());
		}

		private void Send(byte[] data, int count) {
			if (GetFormatCode() != 1) {
				sink.wI(data, count);
				return;
			}
			pendingBody.Write(data, 0, count);
			if (pendingBody.Length < ChunkSize) {
				return;
			}
			byte[] all = pendingBody.ToArray();
			int position = 0;
			for (; all.Length - position >= ChunkSize; position += ChunkSize) {
				sink.wI(new byte[] { 224 + 16 }, 1);
				byte[] chunk = new byte[ChunkSize];
				Array.Copy(all, position, chunk, 0, ChunkSize);
				sink.wI(chunk, ChunkSize);
			}
			pendingBody.SetLength(0);
			pendingBody.Write(all, position, all.Length - position);
		}

		/// <summary>Sends processed body data on to the sink.</summary>
		protected void writeOutput(byte[] data, int count) {
			EnsureHeader();
			Send(data, count);
		}

		public void i(byte[] data, int count) { writeOutput(data, count); }
	}
}
