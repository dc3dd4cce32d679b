/*
 * Produces a two-part multipart/signed body as a pull stream. A state machine emits the opening
 * boundary and copies the body writer's bytes. Once that writer is exhausted, it signs its digest
 * and appends the base64 signature part and the closing boundary. Signing loads one certificate
 * and builds its signer identifier. It may embed that certificate and its chain, then encodes a
 * SignerInfo and wraps everything in a SignedData ContentInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// S/MIME multipart/signed output (RFC 5751): the MIME entity of the body writer as the first
	/// part and a detached CMS signature (application/pkcs7-signature) as the second. The static
	/// members build the CMS pieces CmsSigningStream uses too: W the digest algorithm by number,
	/// J the signer of a certificate, i(certificates, ...) the certificates to embed and
	/// i(digest, ...) an encoded SignerInfo. q sets the signed content type, i(bool) identifies the
	/// signer by subject key identifier, B names the signer identifier kind.
	/// </summary>
	internal sealed class DetachedSignatureStream : ContentStream {
		/// <summary>
		/// This is the PKCS #9 attribute arc. Suffixes 3, 4, 5 and 15, appended below, give the
		/// content-type, message-digest, signing-time and S/MIME capabilities attributes.
		/// </summary>
		private const string SignedAttributesOid = "1.2.840.113549.1.9.";
		private readonly MimeBodyWriter source;
		private readonly string boundary;
		private readonly bool includeCertificates;
		private readonly bool signedAttributes;
		private readonly bool includeChain;
		private readonly int digestAlgorithm;
		private readonly ObjectList certificates;
		private readonly bool signingTime;
		private readonly bool capabilities;
		private readonly int scheme;
		/// <summary>
		/// Defaults to the CMS id-data type, and q replaces it only with a non-empty value.
		/// </summary>
		private string contentType = "1.2.840.113549.1.7.1";
		private bool keyIdentifier;
		/// <summary>
		/// pending is the chunk being handed out and position the next byte in it. state is the
		/// output phase: 0 opening boundary, 1 body, 2 signature part queued, 3 done.
		/// </summary>
		private byte[] pending;
		private int position;
		private int state;

		public DetachedSignatureStream(MimeBodyWriter source, string boundary, bool includeCertificates, bool signedAttributes, bool signContent, bool includeChain, int digestAlgorithm, ObjectList certificates, bool signingTime, bool capabilities, int scheme) {
			this.source = source;
			this.boundary = boundary;
			this.includeCertificates = includeCertificates;
			this.signedAttributes = signedAttributes;
			this.includeChain = includeChain;
			this.digestAlgorithm = digestAlgorithm;
			this.certificates = certificates;
			this.signingTime = signingTime;
			this.capabilities = capabilities;
			this.scheme = scheme;
		}

		public void q(string value) {
			if (!string.IsNullOrEmpty(value)) {
				contentType = value;
			}
		}

		public new void i(bool value) { keyIdentifier = value; }

		public void B(string value) {
			// Spaces and case are ignored, so "Subject Key Identifier" matches. Unrecognized kinds
			// leave the current setting unchanged.
			string kind = (value ?? "").Replace(" ", "").ToLowerInvariant();
			if (kind == "subjectkeyidentifier" || kind == "ski") {
				keyIdentifier = true;
			} else if (kind == "issuerandserialnumber" || kind == "issuerserial") {
				keyIdentifier = false;
			}
		}

		internal static HashAlgorithmName HashName(int digestAlgorithm) {
			switch (digestAlgorithm) {
			case 1: return HashAlgorithmName.SHA1;
			case 2: return HashAlgorithmName.MD5;
			case 5: return HashAlgorithmName.SHA384;
			case 6: return HashAlgorithmName.SHA512;
			case 4: return HashAlgorithmName.SHA256;
			default: throw new ArchiveException(126, "Unsupported digest algorithm: " + digestAlgorithm + ".");
			}
		}

		private static readonly string[] DigestOids = { "", "1.3.14.3.2.26", "1.2.840.113549.2.5", "2.16.840.1.101.3.4.2.4", "2.16.840.1.101.3.4.2.1", "2.16.840.1.101.3.4.2.2", "2.16.840.1.101.3.4.2.3" };

		public static DigestAlgorithmInfo W(int digestAlgorithm) {
			if (digestAlgorithm < 1 || digestAlgorithm >= DigestOids.Length) {
				throw new ArchiveException(126, "Unsupported digest algorithm: " + digestAlgorithm + ".");
			}
			DigestAlgorithmInfo info = new DigestAlgorithmInfo();
			info.i.b = DigestOids[digestAlgorithm];
			return info;
		}

		/// <summary>The certificate with its private key: PEM or base64 text, a PKCS #12 blob or file, or a subject in the user's store.</summary>
		internal static X509Certificate2 Load(Certificate certificate) {
			string text = Encoding.UTF8.GetString(certificate.Store);
			try {
				// Tried in order: PEM text, then base64 DER when StoreType is 99, then a PKCS #12
				// file path, then raw bytes starting with a DER SEQUENCE tag as PKCS #12, and
				// finally a subject-name search in the current user's store.
				if (text.Contains("-----BEGIN")) {
					// The same text is passed as both certificate and key, so a key is attached
					// only when the PEM holds one.
					return text.Contains("PRIVATE KEY") ? X509Certificate2.CreateFromPem(text, text) : X509Certificate2.CreateFromPem(text);
				}
				if (certificate.StoreType == 99) {
					return X509CertificateLoader.LoadCertificate(Convert.FromBase64String(text.Trim()));
				}
				if (File.Exists(text)) {
					return X509CertificateLoader.LoadPkcs12FromFile(text, certificate.Password, X509KeyStorageFlags.Exportable);
				}
				if (certificate.Store.Length > 0 && certificate.Store[0] == 0x30) {
					return X509CertificateLoader.LoadPkcs12(certificate.Store, certificate.Password, X509KeyStorageFlags.Exportable);
				}
				// The text names the store, and the personal store "My" is used when it is empty.
				// The first subject match wins.
				using (X509Store store = new X509Store(string.IsNullOrEmpty(text) ? "My" : text, StoreLocation.CurrentUser)) {
					store.Open(OpenFlags.ReadOnly);
					X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindBySubjectName, certificate.pW(), false);
					if (found.Count > 0) {
						return found[0];
					}
				}
			} catch (Exception error) when (error is CryptographicException || error is FormatException || error is IOException) {
				throw new ArchiveException(error, 1000, "The certificate could not be loaded: " + error.Message);
			}
			throw new ArchiveException(1000, "The certificate \"" + certificate.pW() + "\" was not found.");
		}

		public static SignerIdentifier J(Certificate certificate) {
			SignerIdentifier signer = new SignerIdentifier();
			signer.Certificate = Load(certificate);
			// A DER SEQUENCE of the raw issuer name and the serial as an INTEGER, which is the
			// issuerAndSerialNumber form.
			signer.IssuerAndSerial = ContentInfoBuilder.Der(0x30, signer.Certificate.IssuerName.RawData, ContentInfoBuilder.Der(0x02, signer.Certificate.SerialNumberBytes.ToArray()));
			// KeyIdentifier stays null without a subject key identifier extension. That later
			// forces the issuer-and-serial form even when keyIdentifier is set.
			foreach (X509Extension extension in signer.Certificate.Extensions) {
				if (extension is X509SubjectKeyIdentifierExtension) {
					signer.KeyIdentifier = ((X509SubjectKeyIdentifierExtension)extension).SubjectKeyIdentifierBytes.ToArray();
				}
			}
			return signer;
		}

		public static void i(SignerInfoCollection collection, Certificate certificate, SignerIdentifier signer, bool chain) {
			collection.Add(signer.Certificate.RawData);
			if (!chain) {
				return;
			}
			using (X509Chain built = new X509Chain()) {
				// With revocation unchecked, the chain builds offline. The result of Build is not
				// looked at, and each element it produced is added after the signer's own
				// certificate.
				built.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				built.Build(signer.Certificate);
				foreach (X509ChainElement element in built.ChainElements) {
					collection.Add(element.Certificate.RawData);
				}
			}
		}

		private static byte[] Attribute(string oid, byte[] value) {
			return ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid(oid), ContentInfoBuilder.Der(0x31, value));
		}

		/// <summary>An encoded SignerInfo over the digest (through signed attributes when asked); scheme 1 signs RSA with PSS.</summary>
		public static byte[] i(byte[] digest, DigestAlgorithmInfo algorithm, bool signedAttributes, SignerIdentifier signer, Certificate certificate, bool signingTime, bool keyIdentifier, int scheme, string contentType, bool smimeCapabilities = false) {
			if (digest == null) {
				throw new ArchiveException(126, "Unsupported digest algorithm.");
			}
			// Recovers the digest number from the OID's position in the table. An OID not in the
			// table gives -1, which HashName rejects.
			HashAlgorithmName hashName = HashName(Array.IndexOf(DigestOids, algorithm.i.b));
			bool bySubjectKey = keyIdentifier && signer.KeyIdentifier != null;
			byte[] attributes = null;
			byte[] signed = digest;
			// With signed attributes, the signature covers the hash of the encoded attribute SET
			// instead of the content digest itself.
			if (signedAttributes) {
				List<byte[]> list = new List<byte[]>();
				list.Add(Attribute(SignedAttributesOid + "3", ContentInfoBuilder.Oid(string.IsNullOrEmpty(contentType) ? "1.2.840.113549.1.7.1" : contentType)));
				if (signingTime) {
					// UTCTime with a two-digit year, taken from the current UTC clock.
					list.Add(Attribute(SignedAttributesOid + "5", ContentInfoBuilder.Der(0x17, Encoding.ASCII.GetBytes(DateTime.UtcNow.ToString("yyMMddHHmmss") + "Z"))));
				}
				list.Add(Attribute(SignedAttributesOid + "4", ContentInfoBuilder.Der(0x04, digest)));
				if (smimeCapabilities) {
					byte[][] ciphers = { ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("2.16.840.1.101.3.4.1.42")), ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("2.16.840.1.101.3.4.1.2")), ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.3.7")) };
					list.Add(Attribute(SignedAttributesOid + "15", ContentInfoBuilder.Der(0x30, ciphers)));
				}
				// DER requires SET OF elements in ascending order of their encodings. Compare
				// orders bytewise and puts the shorter first on a shared prefix.
				list.Sort((a, b) => Compare(a, b));
				attributes = ContentInfoBuilder.Der(0x31, list.ToArray());
				// Hashed while still tagged as a SET (0x31); the tag is changed only when the
				// attributes are embedded below.
				signed = CryptographicOperations.HashData(hashName, attributes);
			}
			byte[] signatureAlgorithm;
			byte[] signature;
			using (RSA rsa = signer.Certificate.GetRSAPrivateKey()) {
				if (rsa != null) {
					bool pss = scheme == 1;
					// Scheme 1 selects PSS, and any other value selects PKCS #1 v1.5.
					signature = rsa.SignHash(signed, hashName, pss ? RSASignaturePadding.Pss : RSASignaturePadding.Pkcs1);
					// PKCS #1 v1.5 is identified as rsaEncryption with NULL parameters (05 00).
					signatureAlgorithm = pss ? PssAlgorithm(algorithm, signed.Length) : ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.1.1"), new byte[] { 5, 0 });
				} else {
					// Without an RSA key, ECDSA is tried and the signature is a DER SEQUENCE of r
					// and s. The algorithm is the ecdsa-with identifier for the hash, with the
					// SHA-256 one used for any hash other than SHA-1, SHA-384 or SHA-512.
					using (ECDsa ecdsa = signer.Certificate.GetECDsaPrivateKey()) {
						if (ecdsa == null) {
							throw new ArchiveException(1000, "The signing certificate has no usable private key.");
						}
						signature = ecdsa.SignHash(signed, DSASignatureFormat.Rfc3279DerSequence);
						string oid = hashName == HashAlgorithmName.SHA1 ? "1.2.840.10045.4.1" : hashName == HashAlgorithmName.SHA384 ? "1.2.840.10045.4.3.3" : hashName == HashAlgorithmName.SHA512 ? "1.2.840.10045.4.3.4" : "1.2.840.10045.4.3.2";
						signatureAlgorithm = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid(oid));
					}
				}
			}
			List<byte[]> parts = new List<byte[]>();
			// SignerInfo version 3 goes with a subject key identifier, and version 1 with issuer
			// and serial.
			parts.Add(ContentInfoBuilder.Der(0x02, new byte[] { (byte)(bySubjectKey ? 3 : 1) }));
			parts.Add(bySubjectKey ? ContentInfoBuilder.Der(0x80, signer.KeyIdentifier) : signer.IssuerAndSerial);
			parts.Add(algorithm.Encode());
			if (attributes != null) {
				// Retagged in place to [0] IMPLICIT for embedding in the SignerInfo, after the
				// hash above already used the SET form.
				attributes[0] = 0xA0;
				parts.Add(attributes);
			}
			parts.Add(signatureAlgorithm);
			parts.Add(ContentInfoBuilder.Der(0x04, signature));
			return ContentInfoBuilder.Der(0x30, parts.ToArray());
		}

		/// <summary>
		/// RSASSA-PSS parameters: the hash, MGF1 over the same hash, and the salt length, which the
		/// caller sets to the hash length (32 for SHA-256). The trailer field is left out, so its
		/// default applies.
		/// </summary>
		private static byte[] PssAlgorithm(DigestAlgorithmInfo algorithm, int saltLength) {
			byte[] hash = algorithm.Encode();
			byte[] mgf = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.1.8"), hash);
			byte[] parameters = ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Der(0xA0, hash), ContentInfoBuilder.Der(0xA1, mgf), ContentInfoBuilder.Der(0xA2, ContentInfoBuilder.Der(0x02, new byte[] { (byte)saltLength })));
			return ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid("1.2.840.113549.1.1.10"), parameters);
		}

		private static int Compare(byte[] a, byte[] b) {
			for (int index = 0; index < Math.Min(a.Length, b.Length); index++) {
				if (a[index] != b[index]) {
					return a[index] - b[index];
				}
			}
			return a.Length - b.Length;
		}

		/// <summary>The detached CMS SignedData over the digest of the body.</summary>
		private byte[] Signature() {
			// Called only once the body writer's Read returns 0 (see Fill), after every body byte
			// has been emitted.
			byte[] digest = source.P();
			DigestAlgorithmInfo algorithm = W(digestAlgorithm);
			SignedDataBuilder signedData = new SignedDataBuilder();
			// Sets SignedData version 1 and a single digest algorithm. Only the content type is
			// set on the encapsulated content.
			signedData.g.g = 1;
			signedData.K.H(algorithm);
			signedData.F.g.b = contentType;
			signedData.C.i(includeCertificates);
			// Only the first non-null certificate signs, because the loop breaks after it. With
			// none, no SignerInfo is added.
			for (int index = 0; index < certificates.Count; index++) {
				Certificate certificate = (Certificate)certificates[index];
				if (certificate == null) {
					continue;
				}
				SignerIdentifier signer = J(certificate);
				if (includeCertificates) {
					i(signedData.C, certificate, signer, includeChain);
				}
				signedData.n.H(i(digest, algorithm, signedAttributes, signer, certificate, signingTime, keyIdentifier, scheme, contentType, capabilities));
				break;
			}
			ContentInfoBuilder contentInfo = new ContentInfoBuilder();
			contentInfo.g.b = "1.2.840.113549.1.7.2";
			contentInfo.dzs.L = signedData;
			return contentInfo.B().q;
		}

		private bool Fill() {
			// Advances phases until a chunk with unread bytes exists or state reaches 3. Each pass
			// replaces a spent chunk and resets position.
			while ((pending == null || position >= pending.Length) && state < 3) {
				position = 0;
				if (state == 0) {
					pending = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
					state = 1;
				} else if (state == 1) {
					// The body is copied in chunks of up to 64 KiB, using a fresh buffer each time
					// trimmed to the count read.
					byte[] buffer = new byte[65536];
					int n = source.Read(buffer, 0, buffer.Length);
					if (n > 0) {
						pending = StringUtil2.subArray(buffer, 0, n);
					} else {
						// Base64 lines break every 76 characters. The second part carries fixed
						// smime.p7s headers and is followed by the closing boundary with trailing
						// dashes.
						string encoded = Convert.ToBase64String(Signature(), Base64FormattingOptions.InsertLineBreaks);
						pending = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\nContent-Type: application/pkcs7-signature; name=\"smime.p7s\"\r\nContent-Transfer-Encoding: base64\r\nContent-Disposition: attachment; filename=\"smime.p7s\"\r\n\r\n" + encoded + "\r\n--" + boundary + "--\r\n");
						state = 2;
					}
				} else {
					// Reached after the last part has been handed out, so clearing pending makes
					// Fill, Read and Available report the end.
					pending = null;
					state = 3;
				}
			}
			return pending != null && position < pending.Length;
		}

		/// <summary>
		/// Counts only what is left of the current chunk: 0 before the first read and at the end,
		/// never the whole remaining output.
		/// </summary>
		public override int Available() { return pending == null ? 0 : pending.Length - position; }

		public override int ReadByte() { return Fill() ? pending[position++] : -1; }

		/// <summary>
		/// Returns at most the rest of the current chunk, so a read can be short while more output
		/// follows. A return of 0 marks the end.
		/// </summary>
		public override int Read(byte[] array, int offset, int length) {
			if (!Fill()) {
				return 0;
			}
			int n = Math.Min(length, pending.Length - position);
			Array.Copy(pending, position, array, offset, n);
			position += n;
			return n;
		}

		public override void Close() { source.Close(); }
	}
}
