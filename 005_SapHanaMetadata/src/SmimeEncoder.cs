/*
 * Builds an S/MIME output pipeline by wrapping an input ContentStream in layers: optional logging
 * and transfer decoding, a MIME body writer, then compression, signing and encryption, each
 * optionally followed by Base64 and logging layers. The setters only record options, and Encode
 * reads them when it builds the chain. Encode rewrites the headers field at each stage, so
 * afterwards it holds the MIME headers of the outermost layer. Callers pull data through the
 * returned stream, and GetOutput asks whichever MimeBodyWriter Encode last stored. Reset restores
 * most defaults but leaves signerIdentifier, contentTypeOid, transferDecoding, both option
 * integers and signingFlags as they are.
 */
#pragma warning disable 1591

namespace SapHana.Metadata
{


using System;
using System.Globalization;

	sealed class SmimeEncoder : MimeBase
	{
		bool  embedCertificates  = false;
		bool  compressing  = false;
		bool  detached  = true;
		bool  encrypting  = false;
		bool  binaryEncoding  = false;
		bool includeSignedAttributes = true;
		bool signContent = true;
		bool  includeSignerChain  = false;
		bool  signing  = false;
		bool compressBeforeSigning = false;
		bool  transferDecoding  = false;
		bool  includeSigningTime  = true;
		string digestAlgorithm = "sha256";
		string recipientKeyId = "";
		string keyWrapAlgorithm = "";
		string contentTypeOid = "1.2.840.113549.1.7.1";
		bool  includeSmimeCaps  = false;
		string signerIdentifier = "";
		string headers = "";
		string encryptionAlgorithm = "";
		int keyLength = 0;
		string digestName = "";
		int signingOptions = 0;
		int encryptionOptions = 0;
		int signingFlags = 0;
		ObjectList recipients = new ObjectList();
		/// <summary>
		/// Slot 0 holds the signing certificate and slot 1 the encryption certificate. The whole
		/// list is handed to the signing streams.
		/// </summary>
		ObjectList certificates = new ObjectList();
		MimeBodyWriter bodyWriter = null;
		ILogger2 logger = null;

		internal SmimeEncoder (object parent) : base(parent)
		{
		}
		
		public  void Reset()
		{
			embedCertificates = false;
			compressing = false;
			detached = true;
			encrypting = false;
			binaryEncoding = false;
			includeSignedAttributes = true;
			signContent = true;
			includeSignerChain = false;
			signing = false;
			compressBeforeSigning = false;
			includeSigningTime = true;
			digestAlgorithm = "sha256";
			recipientKeyId = "";
			keyWrapAlgorithm = "";
			includeSmimeCaps = false;
			headers = "";
			encryptionAlgorithm = "";
			keyLength = 0;
			digestName = "";
			// A new list is assigned, so a list passed to SetRecipients earlier is not emptied,
			// unlike certificates, which is cleared in place.
			recipients = new ObjectList();
			certificates.Clear();
			bodyWriter = null;
			logger = null;
		}
		
		public  byte[] GetOutput()
		{
			// Returns null until Encode has created a body writer.
			if (bodyWriter == null) return null;
			return bodyWriter.m();
		}
		
		public  ObjectList GetRecipients()
		{
			return recipients;
		}
		
		public  void SetRecipients(ObjectList list)
		{
			recipients = list;
		}
		
		public  Certificate GetSigningCertificate()
		{
			if (certificates.Count <= 0) return null;
			return (Certificate)certificates[0];
		}
		
		public  void SetEncryptionCertificate(Certificate certificate)
		{
			if (certificate != null)
			{
				// Pads with nulls so that index 1 exists before v is called with it. A null
				// certificate is ignored and leaves the list unchanged.
				while (certificates.Count < 2)
					certificates.Add(null);
				certificates.v(certificate, 1);
			}
		}
		
		public  void SetSigningCertificate(Certificate certificate)
		{
			if (certificate != null)
			{
				// On an empty list the certificate becomes element 0 by appending. Otherwise v is
				// called with index 0.
				if (certificates.Count == 0)
				{
					certificates.Add(certificate);
				}
				else
				{
					certificates.v(certificate, 0);
				}
			}
		}
		
		public  void SetSigningOptions(int options)
		{
			signingOptions = options;
		}
		
		public  void SetEncryptionOptions(int options)
		{
			encryptionOptions = options;
		}
		
		public  string GetEncryptionAlgorithm()
		{
			string value = AlgorithmNames.L(encryptionAlgorithm);
			if (!StringUtil2.fL(value))
			{
				// When the name contains AES or RC2, as judged by Kh, the stored key length is
				// appended. For example, "AES" with keyLength 256 becomes "AESCBC256".
				if (StringUtil2.Kh(value, "AES") || StringUtil2.Kh(value, "RC2"))
				{
					value = value + "CBC" + keyLength;
				}
			}
			return value;
		}
		
		public  void SetEncryptionAlgorithm(string enc)
		{
			// The name is upper-cased and normalized, then tested against names and OIDs in order.
			// The first match sets keyLength, and anything unmatched gets 0.
			enc = enc.ToUpper(CultureInfo.InvariantCulture);
			encryptionAlgorithm = StringUtil2.n(enc);
			if (encryptionAlgorithm.Equals("RC2CBC40") || encryptionAlgorithm.Equals("1.2.840.113549.3.2"))
			{
				keyLength = 40;
			}
			else if (encryptionAlgorithm.Equals("RC2CBC64") || encryptionAlgorithm.Equals("1.2.840.113549.3.2"))
			{
				keyLength = 64;
			}
			else if (encryptionAlgorithm.Equals("RC2CBC128") || encryptionAlgorithm.Equals("1.2.840.113549.3.2"))
			{
				keyLength = 128;
			}
			else if (encryptionAlgorithm.Equals("AESCBC128") || encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.2"))
			{
				keyLength = 128;
			}
			else if (encryptionAlgorithm.Equals("AESCBC192") || encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.22"))
			{
				keyLength = 192;
			}
			else if (encryptionAlgorithm.Equals("AESCBC256") || encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.42"))
			{
				keyLength = 256;
			}
			else if (encryptionAlgorithm.Equals("AESGCM") || encryptionAlgorithm.Equals("AESGCM128") || encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.6"))
			{
				keyLength = 128;
			}
			else if (encryptionAlgorithm.Equals("AESGCM192") || encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.26"))
			{
				keyLength = 192;
			}
			else if (encryptionAlgorithm.Equals("AESGCM256") || encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.46"))
			{
				keyLength = 256;
			}
			else
			{
				keyLength = 0;
			}
			// After the length is fixed, the stored value is mapped through AlgorithmNames.H. If
			// that gives the RC2-CBC or AES-128-CBC OID and no length was found, 128 is used.
			encryptionAlgorithm = AlgorithmNames.H(encryptionAlgorithm);
			if (encryptionAlgorithm.Equals("1.2.840.113549.3.2") || encryptionAlgorithm.Equals("2.16.840.1.101.3.4.1.2"))
			{
				if (keyLength == 0)
				{
					keyLength = 128;
				}
			}
		}
		
		public  bool GetBinaryEncoding()
		{
			return binaryEncoding;
		}
		
		public  void SetBinaryEncoding(bool value)
		{
			binaryEncoding = value;
		}
		
		public  void SetTransferDecoding(bool value)
		{
			transferDecoding = value;
		}
		
		public  void SetDigestAlgorithm(string value)
		{
			digestAlgorithm = value;
		}
		
		public  void SetRecipientKeyId(string value)
		{
			recipientKeyId = value;
		}
		
		public  void SetKeyWrapAlgorithm(string value)
		{
			keyWrapAlgorithm = value;
		}
		
		public  void SetEmbedCertificates(bool value)
		{
			embedCertificates = value;
		}
		
		public  void SetDetachedSignature(bool value)
		{
			detached = value;
		}
		
		public  void SetIncludeSignedAttributes(bool value)
		{
			includeSignedAttributes = value;
		}
		
		public  void SetSignContent(bool value)
		{
			signContent = value;
		}
		
		public  void SetIncludeSignerChain(bool value)
		{
			includeSignerChain = value;
		}
		
		public  void SetDigestName(string value)
		{
			digestName = value;
		}
		
		/// <summary>
		/// Forwards to bodyWriter, so it needs Encode to have run first. Before that, bodyWriter is
		/// null.
		/// </summary>
		public  void SetHeaderValues(string first, string second, string third, string fourth)
		{
			bodyWriter.u(first, second, third, fourth);
		}
		
		public  string GetHeaders()
		{
			return headers;
		}
		
		public  bool IsCompressBeforeSigning()
		{
			return compressBeforeSigning;
		}
		
		public  void SetCompressBeforeSigning(bool value)
		{
			compressBeforeSigning = value;
		}
		
		public  void SetLogger(ILogger2 value)
		{
			logger = value;
		}
		
		public  bool IsLoggingEnabled()
		{
			return (logger != null) && (logger.rp());
		}
		
		public  bool GetIncludeSigningTime()
		{
			return includeSigningTime;
		}
		
		public  void SetIncludeSigningTime(bool value)
		{
			includeSigningTime = value;
		}
		
		public  void SetIncludeSmimeCaps(bool value)
		{
			includeSmimeCaps = value;
		}
		
		public  bool GetIncludeSmimeCaps()
		{
			return includeSmimeCaps;
		}
		
		public  void SetSignerIdentifier(string value)
		{
			signerIdentifier = value;
		}
		
		public  ContentStream Encode(ContentStream input, bool encrypt, bool compress, bool sign, string inputHeaders, bool base64, int digestId)
		{
			if (!StringUtil2.fL(inputHeaders))
			{
				Log(logger, 2, "Input headers: " + inputHeaders);
			}
			bool base64Output = base64;
			encrypting = encrypt;
			compressing = compress;
			signing = sign;
			// A digestId of 0 means "take it from digestName". An unrecognized name throws
			// ArchiveException before any stream is built.
			if (sign && digestId == 0)
			{
				digestId = ParseDigestAlgorithm(digestName);
			}
			if (IsLoggingEnabled())
			{
				input = new LoggingStream(input, logger, ".input", inputHeaders);
			}
			if (transferDecoding)
			{
				// The header search ignores case, and inputHeaders must not be null when
				// transferDecoding is on.
				if (inputHeaders.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: base64"))
				{
					input = new Base64EncodingStream(input);
				}
				else if (inputHeaders.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: quoted-printable"))
				{
					input = new QuotedPrintableEncoderStream(input);
				}
			}
			// The body writer wraps the possibly decoded input together with its headers and
			// digest id. Unless compression-before-signing replaces it, this is the writer the
			// signing stage reads.
			bodyWriter = new MimeBodyWriter(input, inputHeaders, digestId);
			input = bodyWriter;
			headers = "";
			// Compress-first path: compression wraps the body writer, and a new MimeBodyWriter
			// around the compressed layer replaces bodyWriter, so signing reads compressed data.
			// Base64 is added only when no later stage wraps the result; for example, base64=true,
			// sign=false and encrypt=false gives Base64 output.
			if (compress && compressBeforeSigning)
			{
				Log(logger, 2, "Compression enabled");
				Log(logger, 1, "Beginning compression");
				input = new CompressionStream(input, headers, logger);
				base64Output = base64 && !sign && !encrypt;
				headers = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				headers += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				headers = headers + "Content-Transfer-Encoding: " + (base64Output ? "base64" : "binary") + "\r\n\r\n";
				if (base64Output)
				{
					input = new Base64EncodingStream(input);
				}
				if (IsLoggingEnabled())
				{
					input = new LoggingStream(input, logger, ".compress", headers);
				}
				bodyWriter = new MimeBodyWriter(input, headers, digestId);
			}
			// Signing wraps bodyWriter rather than input. On the compress-first path, that is the
			// writer around the compressed layer.
			if (sign)
			{
				string micAlgorithm = GetMicAlgorithm(digestId);
				// Base64 here only when nothing else wraps the signature. For example,
				// base64=true, encrypt=false, compress=true and compressBeforeSigning=false gives
				// false, because compression follows.
				base64Output = base64 && !encrypt && (!compress || compressBeforeSigning);
				Log(logger, 1, "Beginning signing");
				if (detached)
				{
					Log(logger, 2, "Signature detached");
					// Detached signing produces multipart/signed headers with a generated boundary
					// and the micalg value from GetMicAlgorithm. Unlike the non-detached branch,
					// it adds no Base64 layer.
					string boundary = GenerateBoundary();
					Log(logger, 2, "Generated boundary: " + boundary);
					input = new DetachedSignatureStream(bodyWriter, boundary, embedCertificates, includeSignedAttributes, signContent, includeSignerChain, digestId, certificates, includeSigningTime, includeSmimeCaps, signingOptions);
					((DetachedSignatureStream)input).q(contentTypeOid);
					((DetachedSignatureStream)input).i(signingFlags != 0);
					((DetachedSignatureStream)input).B(signerIdentifier);
					headers = "MIME-Version: 1.0\r\n";
					headers = headers + "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=" + micAlgorithm + "; boundary=\"" + boundary + "\"\r\n\r\n";
				}
				else
				{
					Log(logger, 2, "Signature non-detached");
					input = new CmsSigningStream(bodyWriter, includeSignedAttributes, signContent, includeSignerChain, digestId, certificates, includeSigningTime, includeSmimeCaps, signingOptions, contentTypeOid, logger);
					headers = "Mime-Version: 1.0\r\n";
					headers += "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
					if (base64Output)
					{
						headers += "Content-Transfer-Encoding: base64\r\n";
					}
					headers += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
					if (base64Output)
					{
						input = new Base64EncodingStream(input);
					}
				}
				if (IsLoggingEnabled())
				{
					input = new LoggingStream(input, logger, ".sign", headers);
				}
			}
			// Compress-after-signing: the compression stream is given the headers of the previous
			// layer. It is Base64-encoded only if no encryption follows.
			if (compress && !compressBeforeSigning)
			{
				Log(logger, 2, "Compression enabled");
				Log(logger, 1, "Beginning compression");
				input = new CompressionStream(input, headers, logger);
				base64Output = base64 && !encrypt;
				headers = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				headers += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				headers = headers + "Content-Transfer-Encoding: " + (base64Output ? "base64" : "binary") + "\r\n\r\n";
				if (base64Output)
				{
					input = new Base64EncodingStream(input);
				}
				if (IsLoggingEnabled())
				{
					input = new LoggingStream(input, logger, ".compress", headers);
				}
			}
			// Encryption is always the outermost stage, so it uses the caller's base64 flag
			// directly. It receives the previous headers and the recipient count.
			if (encrypt)
			{
				Log(logger, 1, "Beginning encryption");
				input = new EncryptionStream(input, headers, recipients, recipients.Count, encryptionAlgorithm, keyLength, binaryEncoding, digestAlgorithm, recipientKeyId, keyWrapAlgorithm, encryptionOptions, logger);
				headers = "Mime-Version: 1.0\r\n";
				headers += "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\n";
				if (base64)
				{
					headers += "Content-Transfer-Encoding: base64\r\n";
				}
				headers += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
				// The three AES-GCM OIDs, matching the AESGCM names in SetEncryptionAlgorithm,
				// change the smime-type to authEnveloped-data.
				if (encryptionAlgorithm == "2.16.840.1.101.3.4.1.6" || encryptionAlgorithm == "2.16.840.1.101.3.4.1.26" || encryptionAlgorithm == "2.16.840.1.101.3.4.1.46")
				{
					headers = headers.Replace("smime-type=enveloped-data", "smime-type=authEnveloped-data");
				}
				if (base64)
				{
					input = new Base64EncodingStream(input);
				}
				if (IsLoggingEnabled())
				{
					input = new LoggingStream(input, logger, ".encrypt", headers);
				}
			}
			return input;
		}
		
		/// <summary>
		/// Maps a digest name, case-insensitively, or its OID to an internal id from 1 to 6. Only
		/// hyphenated SHA-2 names match, so "sha-256" gives 4 but "sha256" throws.
		/// </summary>
		static int ParseDigestAlgorithm(string name)
		{
			int result = 0;
			if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha1") || name.ToLower(CultureInfo.InvariantCulture).Equals("sha-1") || name.Equals("1.3.14.3.2.26"))
			{
				result = 1;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("md5") || name.Equals("1.2.840.113549.2.5"))
			{
				result = 2;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-256") || name.Equals("2.16.840.1.101.3.4.2.1"))
			{
				result = 4;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-384") || name.Equals("2.16.840.1.101.3.4.2.2"))
			{
				result = 5;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-512") || name.Equals("2.16.840.1.101.3.4.2.3"))
			{
				result = 6;
			}
			else if (name.ToLower(CultureInfo.InvariantCulture).Equals("sha-224") || name.Equals("2.16.840.1.101.3.4.2.4"))
			{
				result = 3;
			}
			else
			{
				throw new ArchiveException(10194,"Unrecognized hash algorithm.");
			}
			return result;
		}
		
		/// <summary>
		/// Reverses ParseDigestAlgorithm for the micalg parameter. Any other id, including 0,
		/// yields an empty string.
		/// </summary>
		static string GetMicAlgorithm(int digestId)
		{
			string result = "";
			if (digestId == 1)
			{
				result = "sha1";
			}
			else if (digestId == 2)
			{
				result = "md5";
			}
			else if (digestId == 4)
			{
				result = "sha-256";
			}
			else if (digestId == 5)
			{
				result = "sha-384";
			}
			else if (digestId == 6)
			{
				result = "sha-512";
			}
			else if (digestId == 3)
			{
				result = "sha-224";
			}
			return result;
		}

		string GenerateBoundary()
		{
			// The seed comes from this object's hash code and is run through a DigestCalculator.
			// ArchiveExceptions from R or oJ are ignored, and the boundary is "boundary" followed
			// by RQ applied to the digest output.
			byte[] seed = StringUtil2.RS(GetHashCode());
			DigestCalculator digest = new DigestCalculator(null, new object());
			digest.J(seed);
			try
			{
				digest.R(1);
				digest.oJ(2);
			}
			catch (ArchiveException)
			{
			}
			return "boundary" + StringUtil2.RQ(digest.m());
		}
		
		static void Log(ILogger2 target, int level, string message)
		{
			// A message is written only when the logger's rw() level is at least the message level
			// and rp() is true. For example, level 2 messages need rw() of 2 or more.
			if (target != null && target.rw() >= level && target.rp())
			{
				target.So(level, message, "INFO");
			}
		}
	}

}
