/*
 * Turns content read from a source writer into a CMS signed-data byte stream: a header, the
 * content cut into octet-string chunks, then a trailer built once the source supplies its digest.
 * It also holds a quoted-printable decoder that keeps incomplete escapes between calls, and an
 * encoding stream that wraps lines and escapes bytes. Two settings handlers send named options to
 * a shared SecuritySettings object and pass the rest to their base class.
 */
using System;
using System.Data.Common;

namespace SapHana.Metadata
{
    /// <summary>
    /// Holds signer details. The string fields start empty, and Data starts as the array held in
    /// ConnectionContext.h.
    /// </summary>
    internal sealed class SignerConfig {
		public Certificate Certificate;

		public byte[] Data = ConnectionContext.h;

		public string Name = "";

		public string Reason = "";

		public string Location = "";

		public string ContactInfo = "";
	}
    internal sealed class CmsSigningStream : ContentStream {
		private MimeBodyWriter source;

		private int digestAlgorithm;

		private int signatureScheme;

		private bool useSignedAttributes;

		private bool includeCertificates;

		private bool includeSigningTime;

		private bool includeChain;

		private bool useKeyIdentifier;

		private int bufferLength;

		private byte[] buffer;

		private byte[] header;

		private byte[] trailer;

		private int position;

		private int state;

		private ObjectList certificates;

		private ILogger2 logger;

		/// <summary>
		/// Default content-type identifier that goes into the envelope. The constructor always
		/// replaces it with its contentType argument.
		/// </summary>
		private string contentType = "1.2.840.113549.1.7.1";

    internal CmsSigningStream (MimeBodyWriter source, bool useSignedAttributes, bool includeCertificates, bool includeChain, int digestAlgorithm, ObjectList certificates, bool includeSigningTime, bool useKeyIdentifier, int signatureScheme, string contentType, ILogger2 logger) {
			this.source = source;
			this.useSignedAttributes = useSignedAttributes;
			this.includeCertificates = includeCertificates;
			this.includeChain = includeChain;
			this.digestAlgorithm = digestAlgorithm;
			this.certificates = certificates;
			this.includeSigningTime = includeSigningTime;
			this.useKeyIdentifier = useKeyIdentifier;
			this.signatureScheme = signatureScheme;
			this.contentType = contentType;
			this.logger = logger;
			// Each known algorithm code maps to a zero-filled array of its digest length in bytes.
			// Any other code leaves digest null. The envelope built from it here gives the header
			// that state 0 emits.
			byte[] digest = null;
			if (digestAlgorithm == 1) {
				digest = new byte[20];
			}
			else if (digestAlgorithm == 2) {
				digest = new byte[16];
			}
			else if (digestAlgorithm == 4) {
				digest = new byte[32];
			}
			else if (digestAlgorithm == 5) {
				digest = new byte[48];
			}
			else if (digestAlgorithm == 6) {
				digest = new byte[64];
			}
			else if (digestAlgorithm == 3) {
				digest = new byte[28];
			}
			this.BuildEnvelope(digest);
		}
    public override int ReadByte () {
			// When the buffer is used up, FillBuffer moves the state machine forward. A length of
			// zero after that means the header, chunks and trailer have all been read.
			if (this.position >= this.bufferLength) {
				this.FillBuffer();
				if (this.bufferLength == 0) {
					return -1;
				}
			}
			return this.buffer[this.position++];
		}
    public override int Read (byte[] destination) {
			return this.Read(destination, 0, destination.Length);
		}
    public override int Read (byte[] destination, int offset, int count) {
			// Copies across buffer refills until count bytes are read or the stream ends. At the
			// end it returns the bytes copied so far, which can be 0 rather than -1.
			int total = 0;
			while (total < count) {
				if (this.position >= this.bufferLength) {
					this.FillBuffer();
				}
				if (this.bufferLength <= 0) {
					break;
				}
				int chunk = System.Math.Min(count - total, this.bufferLength - this.position);
				ArrayUtil.F(this.buffer, this.position, destination, offset + total, chunk);
				total += chunk;
				this.position += chunk;
			}
			return total;
		}
    public override int Available () {
			// Unread buffered bytes plus whatever the source reports, clamped so a negative sum
			// comes out as 0.
			int remaining = this.bufferLength - this.position + this.source.xI();
			if (remaining <= 0) {
				return 0;
			}
			return remaining;
		}
    public override void Close () {
			this.source.xo();
		}
    /// <summary>
    /// State machine: 0 emits the header and moves to 1. State 1 reads up to 65536 source bytes per
    /// call and wraps each read in an octet-string header. When the source returns nothing, it
    /// moves to 3, which rebuilds the envelope with the real digest, emits only its trailer and
    /// moves to 4. In state 4 the buffer stays empty, which readers treat as the end.
    /// </summary>
    private void FillBuffer () {
			this.position = 0;
			this.bufferLength = 0;
			if (this.state == 0) {
				this.buffer = StringUtil2.W(this.header);
				this.bufferLength = this.buffer.Length;
				this.state = 1;
				return;
			}
			if (this.state == 1) {
				this.buffer = new byte[65536];
				this.bufferLength = this.source.pN(this.buffer);
				if (this.bufferLength > 0) {
					// Six extra bytes fit the largest header: a tag byte, a length-form byte and
					// up to four length bytes.
					byte[] chunk = new byte[this.bufferLength + 6];
					int headerLength = CmsSigningStream.WriteOctetStringHeader(chunk, this.bufferLength);
					ArrayUtil.F(this.buffer, 0, chunk, headerLength, this.bufferLength);
					this.buffer = chunk;
					this.bufferLength += headerLength;
					return;
				}
				this.state = 3;
			}
			if (this.state != 3) {
				return;
			}
			byte[] digest = null;
			if (this.digestAlgorithm != 0) {
				digest = this.source.P();
			}
			// The header from this rebuild is not emitted again, because state 0 already sent the
			// earlier one. Only the new trailer, which carries the real digest, is used.
			this.BuildEnvelope(digest);
			this.buffer = StringUtil2.W(this.trailer);
			this.bufferLength = this.buffer.Length;
			this.state = 4;
			CmsSigningStream.Log(this.logger, 1, "Signing complete", "INFO");
		}
    private void BuildEnvelope (byte[] digest) {
			bool headerBuilt = this.header != null;
			SignedDataResult result = CmsSigningStream.CreateSignedData(null, digest, this.useSignedAttributes, this.includeCertificates, this.includeChain, this.digestAlgorithm, this.certificates, this.includeSigningTime, this.useKeyIdentifier, this.signatureScheme, this.contentType, headerBuilt, this.logger);
			// The built structure is split at result.bqb: the bytes before it become the header
			// and the bytes after it the trailer, with the content chunks streamed between them.
			this.header = StringUtil2.q(result.q, 0, result.bqb);
			this.trailer = StringUtil2.q(result.q, result.bqb, result.q.Length - result.bqb);
		}
    private static SignedDataResult CreateSignedData (byte[] content, byte[] digest, bool useSignedAttributes, bool includeCertificates, bool includeChain, int digestAlgorithm, ObjectList certificates, bool includeSigningTime, bool useKeyIdentifier, int signatureScheme, string contentType, bool headerBuilt, ILogger2 logger) {
			DigestAlgorithmInfo algorithm = DetachedSignatureStream.W(digestAlgorithm);
			SignedDataBuilder signedData = new SignedDataBuilder();
			signedData.g.g = 1;
			signedData.K.H(algorithm);
			signedData.F.g.b = contentType;
			// No content bytes go into the structure itself. The content reaches the output only
			// through the chunks FillBuffer inserts between header and trailer.
			if (content == null) {
				signedData.F.dzs.L = new NullDataSource();
			}
			else {
				signedData.F.dzs.L = new ContentDataSource(content);
			}
			signedData.F.dzs.i(true);
			signedData.C.i(includeCertificates);
			// headerBuilt is false on the first build and true on the rebuild. As a result, the
			// algorithm is logged once at the start and each signing certificate once at the end.
			if (!headerBuilt) {
				CmsSigningStream.Log(logger, 1, "Using signature hash algorithm: " + algorithm.i.b + " (" + DigestNames.P(algorithm.i.b) + ")", "SIGN");
			}
			SignerInfoCollection signerCertificates = new SignerInfoCollection();
			// Every certificate in the list adds one signer entry, built from the same digest and
			// options.
			for (int index = 0; index < certificates.Count; index++) {
				Certificate certificate = (Certificate)certificates[index];
				if (headerBuilt) {
					CmsSigningStream.Log(logger, 1, "Signing with certificate \"" + CertificateNames.WH(certificate.pW()) + "\"", "SIGN");
				}
				SignerIdentifier signer = DetachedSignatureStream.J(certificate);
				if (includeCertificates) {
					DetachedSignatureStream.i(signerCertificates, certificate, signer, includeChain);
				}
				signedData.n.H(DetachedSignatureStream.i(digest, algorithm, useSignedAttributes, signer, certificate, includeSigningTime, useKeyIdentifier, signatureScheme, ""));
			}
			// The collected certificates, with chains when includeChain is set, replace the
			// certificate set that was set up before the loop.
			if (includeCertificates) {
				signedData.C = signerCertificates;
			}
			SigningHooks.O(logger, "SIGN", signedData);
			SigningHooks.D(logger, "SIGN", signedData);
			ContentInfoBuilder contentInfo = new ContentInfoBuilder();
			contentInfo.g.b = "1.2.840.113549.1.7.2";
			contentInfo.dzs.L = signedData;
			return contentInfo.B();
		}
    /// <summary>
    /// Writes a DER octet-string tag and length and returns the number of bytes written. For
    /// example, length 300 gives 04 82 01 2C (4 bytes), and 65536 gives 04 83 01 00 00 (5 bytes).
    /// </summary>
    private static int WriteOctetStringHeader (byte[] target, int length) {
			int index = 0;
			target[index++] = 4;
			if (length < 128) {
				target[index++] = (byte)length;
				return index;
			}
			int byteCount = 0;
			int i;
			// byteCount ends as the index of the highest non-zero byte plus one. For 300, i=0 and
			// i=1 are non-zero, so the count is 2.
			for (i = 0; i < 4; i++) {
				if (length >> 8 * i != 0) {
					byteCount = i + 1;
				}
			}
			target[index++] = (byte)(byteCount | 128);
			i = byteCount;
			while (i > 0) {
				// Writes the length big-endian, highest byte first. The uint cast stops sign bits
				// from being shifted in.
				target[index++] = (byte)((uint)length >> 8 * i - 8 & 255);
				i--;
			}
			return index;
		}
    /// <summary>
    /// Writes only when a logger exists, its level rw() is at least the message level, and rp()
    /// reports true.
    /// </summary>
    private static void Log (ILogger2 logger, int level, string message, string category) {
			if (logger == null) {
				return;
			}
			if (logger.rw() < level) {
				return;
			}
			if (!logger.rp()) {
				return;
			}
			logger.So(level, message, category);
		}
	}
    internal sealed class QuotedPrintableDecoder {
		/// <summary>
		/// Holds input bytes left over from an incomplete escape at the end of the last call. They
		/// are placed ahead of the next call's data.
		/// </summary>
		internal byte[] leftover = new byte[0];

    public QuotedPrintableDecoder () {
		}
    /// <summary>
    /// Literal bytes are copied through and an escape "=XY" becomes one byte. The pair "=" CR LF is
    /// a soft line break and produces nothing. When a sequence is cut off at the end of the input,
    /// decoding stops at its '=' so that it is completed on the next call.
    /// </summary>
    public byte[] Decode (byte[] data, int offset, int count) {
			byte[] single = new byte[1];
			byte[] input = new byte[this.leftover.Length + count];
			ArrayUtil.F(this.leftover, 0, input, 0, this.leftover.Length);
			ArrayUtil.F(data, offset, input, this.leftover.Length, count);
			ByteBuffer output = new ByteBuffer();
			byte[] hex = new byte[2];
			int start = 0;
			while (start < input.Length) {
				int pos = start;
				byte current = input[pos++];
				if (current == 61) {
					if (pos >= input.Length) {
						break;
					}
					byte next = input[pos++];
					// An '=' right after '=' means a soft break split an escape. The next two
					// bytes must be CR LF, and the byte after them becomes the first hex digit.
					// For example, "=" "=\r\n" "41" gives 0x41.
					if (next == 61) {
						if (pos + 2 >= input.Length) {
							break;
						}
						if (input[pos++] != 13 || input[pos++] != 10) {
							throw new ArchiveException(1, "Protocol error.");
						}
						next = input[pos++];
					}
					hex[0] = next;
					if (pos >= input.Length) {
						break;
					}
					hex[1] = input[pos++];
					if (hex[0] == 13 && hex[1] == 10) {
						start = pos;
						continue;
					}
					if (((hex[0] >= 48 && hex[0] <= 57) || (hex[0] >= 65 && hex[0] <= 70) || (hex[0] >= 97 && hex[0] <= 102)) && ((hex[1] >= 48 && hex[1] <= 57) || (hex[1] >= 65 && hex[1] <= 70) || (hex[1] >= 97 && hex[1] <= 102))) {
						// Letters a–f subtract 87 and A–F subtract 55, giving 10–15; digits
						// subtract 48. For example, "3D" gives 3<<4 | 13 = 0x3D.
						int value = hex[0] - ((hex[0] > 96) ? 87 : ((hex[0] > 64) ? 55 : 48)) << 4 & 240;
						value |= hex[1] - ((hex[1] > 96) ? 87 : ((hex[1] > 64) ? 55 : 48)) & 15;
						single[0] = (byte)(value & 255);
						output.J(single, 0, 1);
					}
					else {
						throw new ArchiveException(1, "Protocol error.");
					}
				}
				else {
					output.e(current);
				}
				start = pos;
			}
			this.leftover = StringUtil2.q(input, start, input.Length - start);
			return output.B();
		}
	}
    /// <summary>
    /// Encodes a source stream as quoted-printable, one output buffer at a time.
    /// </summary>
    internal sealed class QuotedPrintableEncoderStream : ContentStream {
		private int readPosition;

		private int available;

		private int lineLength;

		private ContentStream source;

		/// <summary>
		/// Filling stops once more than 16284 bytes are waiting. The remaining 100 bytes leave room
		/// for one more flushed line with its soft break and CR LF.
		/// </summary>
		private byte[] output = new byte[16384];

		/// <summary>
		/// A source byte already read when the buffer filled up. -1 means none is held.
		/// </summary>
		private int pending = -1;

		/// <summary>
		/// The line being built. A single step adds at most three bytes before a flush, so it never
		/// goes past 79.
		/// </summary>
		private byte[] line = new byte[128];

		private static byte[] HexDigits = new byte[]
		{
			48,
			49,
			50,
			51,
			52,
			53,
			54,
			55,
			56,
			57,
			65,
			66,
			67,
			68,
			69,
			70
		};

    public QuotedPrintableEncoderStream (ContentStream source) {
			this.source = source;
		}
    /// <summary>
    /// Refills only after all buffered output has been consumed. Returns -1 when Fill adds nothing.
    /// </summary>
    public override int Read (byte[] destination, int offset, int count) {
			if (this.available == 0) {
				this.readPosition = 0;
				this.Fill();
				if (this.available == 0) {
					return -1;
				}
			}
			int length = (this.available > count) ? count : this.available;
			ArrayUtil.F(this.output, this.readPosition, destination, offset, length);
			this.readPosition += length;
			this.available -= length;
			return length;
		}
    public override int Read (byte[] destination) {
			return this.Read(destination, 0, destination.Length);
		}
    public override int ReadByte () {
			if (this.available == 0) {
				this.readPosition = 0;
				this.Fill();
				if (this.available == 0) {
					return -1;
				}
			}
			this.available--;
			return (this.output[this.readPosition++] & 255);
		}
    public override void Close () {
			this.source.Close();
		}
    /// <summary>
    /// Lines longer than 76 are cut at 75. The cut moves earlier to the first '=' found from index
    /// 73 up to lineLength-3, so an escape is never split. A soft break '=' follows the cut, and
    /// the rest moves to the front of the line. Shorter lines are written whole, and a trailing
    /// space or tab becomes =20 or =09. Every path ends with CR LF.
    /// </summary>
    private void FlushLine () {
			int cut = 75;
			if (this.lineLength > 76) {
				for (int i = 73; i < this.lineLength - 2; i++) {
					if (this.line[i] == 61) {
						cut = i;
						break;
					}
				}
				ArrayUtil.F(this.line, 0, this.output, this.available, cut);
				this.available += cut;
				this.lineLength -= cut;
				this.output[this.available++] = 61;
				ArrayUtil.F(this.line, cut, this.line, 0, this.lineLength);
			}
			else if (this.lineLength > 0) {
				ArrayUtil.F(this.line, 0, this.output, this.available, this.lineLength);
				this.available += this.lineLength;
				this.lineLength = 0;
				byte last = this.output[this.available - 1];
				if (last == 32 || last == 9) {
					this.output[this.available - 1] = 61;
					this.output[this.available++] = QuotedPrintableEncoderStream.HexDigits[last >> 4 & 15];
					this.output[this.available++] = QuotedPrintableEncoderStream.HexDigits[last & 15];
				}
			}
			this.output[this.available++] = 13;
			this.output[this.available++] = 10;
		}
    private void Fill () {
			int current;
			int next = -1;
			if (this.pending == -1) {
				current = this.source.ReadByte();
			}
			else {
				current = this.pending;
				this.pending = -1;
			}
			while (current != -1) {
				// A CR LF pair in the source becomes a hard line break. A CR followed by any other
				// byte keeps that byte in next and encodes the CR as =0D.
				if (current == 13 && (next = this.source.ReadByte()) == 10) {
					this.FlushLine();
					next = -1;
					current = this.source.ReadByte();
					if (this.available <= 16284) {
						continue;
					}
					this.pending = current;
					break;
				}
				// Tab and printable bytes other than '=' (61) are copied as they are. Every other
				// byte, including '=', becomes '=' followed by two uppercase hex digits.
				if ((current >= 32 && current <= 60) || (current >= 62 && current <= 126) || current == 9) {
					this.line[this.lineLength++] = (byte)current;
				}
				else {
					this.line[this.lineLength++] = 61;
					this.line[this.lineLength++] = QuotedPrintableEncoderStream.HexDigits[current >> 4 & 15];
					this.line[this.lineLength++] = QuotedPrintableEncoderStream.HexDigits[current & 15];
				}
				if (this.lineLength > 76) {
					this.FlushLine();
				}
				if (next == -1) {
					current = this.source.ReadByte();
				}
				else {
					current = next;
					next = -1;
				}
				if (this.available > 16284) {
					this.pending = current;
					break;
				}
			}
			// When the source is exhausted, the last partial line is added without a trailing CR
			// LF.
			if (this.pending == -1 && this.lineLength > 0) {
				ArrayUtil.F(this.line, 0, this.output, this.available, this.lineLength);
				this.available += this.lineLength;
				this.lineLength = 0;
			}
		}
	}
    internal sealed class SecureSettingsProvider : SecurityHandlerBase {
		internal SecuritySettings settings;

		private bool tempFileUsed;

		/// <summary>
		/// When non-empty, GetFileName appends it to KK() in place of the base name.
		/// </summary>
		private string fileSuffix = "";
        public SecureSettingsProvider (object owner, object context) : base(owner, context) {
			this.settings = new SecuritySettings(owner, context);
		}
        protected internal override bool IsTempFileUsed () {
			return this.tempFileUsed;
		}
        public void SetSecurityFlag (bool value) {
			this.settings.z(value);
		}
        public void SetOwnerPassword (string value) {
			this.settings.A(value);
		}
        public void SetKeyName (string value) {
			this.settings.hx(value);
		}
        public void SetReversible (bool value) {
			this.settings.R(value);
		}
        public override string GetFileName () {
			if (this.fileSuffix.Length <= 0) {
				return base.GetFileName();
			}
			return this.KK() + this.fileSuffix;
		}
        protected internal override string ResolveOption (ArgumentReader request) {
			// When request.J() is false, the crypto-API selectors update both the settings and the
			// base handler, and the base result is returned.
			if (!request.J() && (request.L("UseCryptoAPI") || request.L("UseInternalSecurityAPI"))) {
				this.settings.J(request);
				return base.ResolveOption(request);
			}
			if (request.L("UseCryptoAPI") || request.L("UseInternalSecurityAPI") || request.L("UsePSS") || request.L("UseOAEP") || request.L("RequirePSS") || request.L("RequireOAEP") || request.L("SMIMECapabilities") || request.L("OAEPRSAHashAlgorithm") || request.L("OAEPMGF1HashAlgorithm") || request.L("OAEPParams")) {
				return this.settings.J(request);
			}
			// UseTempFile returns the current flag as text when request.J() is true. Otherwise it
			// sets the flag from request.A() and returns an empty string.
			if (!request.L("UseTempFile")) {
				return base.ResolveOption(request);
			}
			if (request.J()) {
				return this.tempFileUsed.ToString();
			}
			this.tempFileUsed = request.A();
			return "";
		}
	}
    internal sealed class SecureSettingsReader : SecurityHandlerBaseLite {
		internal SecuritySettings settings;
        public SecureSettingsReader (object owner, object context) : base(owner, context) {
			this.settings = new SecuritySettings(owner, context);
		}
        public void SetOwnerKey (string value) {
			this.settings.hx(value);
		}
        protected internal override string ResolveOption (ArgumentReader request) {
			if (!request.J() && (request.L("UseCryptoAPI") || request.L("UseInternalSecurityAPI"))) {
				this.settings.J(request);
				return base.ResolveOption(request);
			}
			// The routed names differ from the provider's: NormalizeMIC is included, while
			// SMIMECapabilities and UseTempFile go to the base.
			if (request.L("UseCryptoAPI") || request.L("UseInternalSecurityAPI") || request.L("UsePSS") || request.L("UseOAEP") || request.L("RequirePSS") || request.L("RequireOAEP") || request.L("OAEPRSAHashAlgorithm") || request.L("OAEPMGF1HashAlgorithm") || request.L("OAEPParams") || request.L("NormalizeMIC")) {
				return this.settings.J(request);
			}
			return base.ResolveOption(request);
		}
	}
}
