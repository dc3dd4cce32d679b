/*
 * Wraps a single connection handle together with its URL, a transfer counter, a closed flag and a
 * persistent-auth flag. Server certificates are checked against a configured criterion, and every
 * outcome is written to a logger. Certificate settings are routed to many component types by
 * testing the runtime type of the target. A character-driven state machine parses sectioned
 * configuration text, reports sections, tags and values to a listener, and follows include and
 * includedir commands through child parsers.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

using EvdeFen.Sql;

namespace SapHana.Metadata {
	/// <summary>
	/// Owns one ConnectionHandle2, created in the constructor and reused for its whole life. Only
	/// MarkClosed sets the closed flag, and only ResetTransfer sets persistentAuth.
	/// </summary>
	internal class ConnectionManager {
		private string connectionUrl;
		/// <summary>
		/// Written only by ResetTransfer, and only when that call passes a non-negative value.
		/// </summary>
		private long transferredBytes;
		private int timeout;
		private bool closed;
		/// <summary>
		/// Set to true when ResetTransfer finds a Persistent-Auth entry whose value matches "true".
		/// Nothing in this class sets it back to false.
		/// </summary>
		private bool persistentAuth;
		private ConnectionHandle2 connection;

		public ConnectionManager(string url, int connectionTimeout) {
			connectionUrl = url;
			connection = new ConnectionHandle2(null);
			timeout = connectionTimeout;
			// Both pX options are sent only for a non-null, non-empty URL. With null or an empty
			// URL the handle gets neither option.
			if ((connectionUrl != null) && (connectionUrl.Length > 0)) {
				connection.pX("KeepAlive=True");
				connection.pX("PreserveConnection=true");
			}

			closed = false;
		}

		public bool IsClosed() {
			return closed;
		}

		public string GetConnectionString() {
			return connectionUrl;
		}

		public long GetTransferredData() {
			return transferredBytes;
		}

		/// <summary>
		/// Both handle checks must return true. There is no caching, so each call asks the handle
		/// again.
		/// </summary>
		public bool IsConnected() {
			return connection.v() && connection.u();
		}

		/// <summary>
		/// Stays false until a ResetTransfer call has seen a matching Persistent-Auth entry, even
		/// while IsConnected returns true.
		/// </summary>
		public bool IsReady() {
			return IsConnected() && persistentAuth;
		}

		public string GetServerAddress() {
			return connection.z();
		}

		public string GetState() {
			return connection.Ok();
		}

		public string GetMessage() {
			return connection.m();
		}

		/// <summary>
		/// The URL goes through System.Uri first. A relative or malformed string throws before pm
		/// runs, so the host, scheme and URL are not half applied.
		/// </summary>
		public void SetUrl(string strUrl) {
			SetHostAndScheme(strUrl);
			connection.pm(strUrl);
		}

		public void SetOption(string ssoAuthInfo) {
			connection.pA(ssoAuthInfo);
		}

		public void ApplySetting(string password) {
			connection.Se(password);
		}

		/// <summary>
		/// Returns the same handle this manager keeps using, so any change a caller makes to it
		/// affects this manager as well.
		/// </summary>
		public ConnectionHandle2 Configure(ConnectionHandler context) {
			connection.i(context);
			return connection;
		}

		/// <summary>
		/// A negative argument leaves the counter as it is. For example, ResetTransfer(-1) keeps
		/// the current count and ResetTransfer(0) sets it to zero. The handle is reset either way.
		/// </summary>
		public void ResetTransfer(long bytesTransferred) {
			if (bytesTransferred >= 0)
				transferredBytes = bytesTransferred;

			//Reset the data
			connection.i(null);
			connection.pX("ResetTransferredData");

			//need to reset PostDataAfterNegotiate
			//check to see if Persistent-Auth was enabled
			bool persAuth = false;
			// Every entry from 0 to t()-1 is checked with a case-sensitive Equals on its name.
			// Because persAuth is overwritten on each match, the last Persistent-Auth entry
			// decides the result.
			for (int i = 0; i < connection.t(); i++) {
				if (connection.Sv(i).Equals("Persistent-Auth")) {
					persAuth = StringHelper2.q(connection.Sm(i), "true");
				}
			}
			// The Persistent-Auth value has already been read from the handle before q() and OD()
			// run on it.
			connection.q();
			connection.OD();
			// If no matching entry is found, persistentAuth keeps its earlier value instead of
			// being cleared.
			if (persAuth) {
				connection.pX("PostDataAfterNegotiate=false");
				persistentAuth = true;
			}
		}

		/// <summary>
		/// Same as ResetTransfer(0): the counter is set to zero and the handle is reset.
		/// </summary>
		internal void Reset() {
			ResetTransfer(0);
		}

		internal void MarkClosed() {
			closed = true;
		}

		/// <summary>
		/// A ConnectionException from the handle is swallowed, so Disconnect does not throw that
		/// type. The closed flag is left alone; MarkClosed sets it separately.
		/// </summary>
		internal void Disconnect() {
			try {
				connection.i(null);
				connection.W(false);
			}
			catch (ConnectionException) {
				// No Action
			}
		}

		/// <summary>
		/// Uri.Host leaves out the port and path, so only the host name and the scheme reach pH and
		/// pe.
		/// </summary>
		private void SetHostAndScheme(string a) {
			Uri uri = new Uri(a);

			connection.pH(uri.Host);
			connection.pe(uri.Scheme);
		}
	}

	/// <summary>
	/// A singleton whose validation leaves the reasons array untouched and whose ValidationFailed
	/// always returns false. It is the default Validator and the result of both ValidatorFor
	/// overloads.
	/// </summary>
	internal class NullCertValidator : CertValidatorBase {
		public static NullCertValidator Instance = new NullCertValidator();

		private NullCertValidator() {
		}

		public void ValidateCertificate(ILogger logger, byte[] cer, object chain, bool[] reasons) {
		}

		public bool ValidationFailed() {
			return false;
		}
	}

	internal class CertificateValidator {
		/// <summary>
		/// Logs at level 2 without checking IsEnabled first. Any exception raised while logging is
		/// swallowed, so logging can never change a validation result.
		/// </summary>
		public static void LogCertificateAccepted(String module, ILogger logger, String cert, bool accepted) {
			try {
				if (logger != null) {
					logger.Log(2, LogCategory.j.L(module), "Certificate validation complete. Server Certificate: [{0}] Accepted: {1}",
						new object[] { cert, StringUtil.aYr(accepted) });
				}
			} catch (Exception) {}
		}

		public static void LogValidation(ILogger logger, String cert, byte[] userCert, bool accepted) {
			LogUserAuthorized(null, logger, cert, userCert, accepted);
		}

		/// <summary>
		/// Logs only when level 4 is enabled for the category. LogValidation and the RSA key path
		/// call this with a null module.
		/// </summary>
		public static void LogUserAuthorized(String module, ILogger logger, String cert, byte[] userCert, bool accepted) {
			try {
				if ((logger != null) && logger.IsEnabled(4, LogCategory.j)) {
					logger.Log(4,
                        LogCategory.j.L(module), 
						"Certificate validation complete. User Authorized SSL Cert: [{0}] Server Cert: [{1}] Accepted: {2}",
						new object[] { cert, StringUtil.ajU(userCert), StringUtil.aYr(accepted) });
				}
			} catch (Exception) {}
		}

		/// <summary>
		/// Builds one line per certificate. For example, with storeServer true and i = 0, the line
		/// reads "Server Cert0: [text]", since the index follows "Server Cert" directly. The output
		/// is logged at level 5 only.
		/// </summary>
		public static void LogCertificateChain(ILogger logger, ItemList3<byte[]> certs, bool storeServer) {
			try {
				if ((logger != null) && logger.IsEnabled(5, LogCategory.j) && (certs != null)) {
					TextBuilder sb = new TextBuilder();
					if (storeServer) {
						sb.acM("Server Certs:\r\n");
					} else {
						sb.acM("Client Certs:\r\n");
					}

					for(int i = 0; i < certs.Sl(); i++) {
						if (storeServer) {
							sb.acM("Server Cert");
						} else {
							sb.acM("Client Cert");
						}
						sb.acM(StringUtil.Hx("{0}: [{1}]\r\n", new string[] {"" + i, StringUtil.ajU(certs.Mr(i))}));
					}

					logger.Log(5, LogCategory.j, sb.ToString(), new object[] { });
				}
			} catch (Exception) {}
		}

		public static bool IsCertificateTrusted(String cert, ILogger logger, byte[] userCert, bool accept) {
			return ValidateCertificate(null, cert, logger, userCert, accept);
		}

		/// <summary>
		/// A null, empty or "trusted" criterion (compared after ToLower) returns accept unchanged.
		/// An exact "*" returns true. Any other criterion is matched against each certificate in
		/// the parsed userCert chain, then tried as an RSA public key. Exceptions and the no-match
		/// case return false.
		/// </summary>
		public static bool ValidateCertificate(String module, String certCrit, ILogger logger, byte[] userCert, bool accept) {
			bool isAccepted = false;
			string acceptedCert = certCrit;
			ItemList3<byte[]> certCache = null;

			try {
				if ((acceptedCert == null) || (acceptedCert.Length <= 0) || acceptedCert.ToLower().Equals("trusted")) {
					// When accept is false, the chain is parsed only so that each certificate can
					// be logged. The value returned is still accept.
					if (!accept) {
						CertificateCollector val = new CertificateCollector();
						CertificateInfo x509 = new CertificateInfo(val);

						x509.t(9);
						x509.v(userCert);
						x509.B();

						// The collector creates its list only on its first certificate, so this
						// can be null. The loop below would then throw, which the outer catch
						// turns into false.
						certCache = val.GetCertificates();

						for (int i = 0; i < certCache.Sl(); i++) {
							x509.n(certCache.Mr(i));
							String desc = DescribeCertificate(x509);

							LogCertificateAccepted(module, logger, desc, accept);
						}
					}

					LogUserAuthorized(module, logger, acceptedCert, userCert, accept);
					return accept;
				}

				// Matches "*" exactly and returns true without parsing userCert.
				if (acceptedCert.Equals("*")) {
					LogUserAuthorized(module, logger, acceptedCert, userCert, true);
					return true;
				}

				//Validate actual SSL Server certificates
				CertificateCollector val2 = new CertificateCollector();
				CertificateInfo x5092 = new CertificateInfo(val2);

				x5092.t(9);
				x5092.v(userCert);
				x5092.B();

				certCache = val2.GetCertificates();

				string certCrit3 = "";

				// Removes spaces and colons so that formatted and plain fingerprints compare
				// equal. For example, "AB:CD EF" becomes "ABCDEF". Several entries may be
				// separated by ';'.
				certCrit3 = acceptedCert.Replace(" ", "").Replace(":", "");

				CertificateInfo x509_2 = new CertificateInfo();

				string[] certs;
				if (certCrit3.IndexOf(";") > -1) {
					certs = StringHelper2.C(certCrit3, ";");
				} else {
					certs = new String[] { certCrit3 };
				}

				// Each criterion entry is checked against every chain certificate. The first match
				// on either R() or e() returns true at once.
				foreach (string cert in certs) {
					for (int i = 0; i < certCache.Sl(); i++) {
						x509_2.D();
						x509_2.n(certCache.Mr(i));

						String desc = DescribeCertificate(x509_2);

						// With accept false, each certificate is logged once per criterion entry.
						// For example, 2 entries and 3 certificates produce up to 6 log lines.
						if (!accept) {
							LogCertificateAccepted(module, logger, desc, accept);
						}

						if (StringHelper2.q(cert, x509_2.R())) {
							LogUserAuthorized(module, logger, acceptedCert, userCert, true);
							return true;
						} else {
							if (StringHelper2.q(cert, x509_2.e())) {
								LogUserAuthorized(module, logger, acceptedCert, userCert, true);
								return true;
							}
						}
					}
				}

				// Explicit check for RSA Public Key
				if (acceptedCert.StartsWith("-----BEGIN RSA PUBLIC KEY-----")) {
					// Used only when the raw criterion, spaces included, starts with the PEM RSA
					// public key header. The key is loaded through a new collector, and every
					// chain certificate is compared with every collected item using StringUtil.Lg.
					CertificateCollector val3 = new CertificateCollector();

					x509_2.D();
					x509_2.R(val3);
					x509_2.t(9);
					x509_2.W(acceptedCert);
					x509_2.B();

					ItemList3<byte[]> certCache3 = val3.GetCertificates();

					for (int i = 0; i < certCache.Sl(); i++) {
						for (int j = 0; j < certCache3.Sl(); j++) {
							if (StringUtil.Lg(certCache.Mr(i), certCache3.Mr(j))) {
								LogValidation(logger, acceptedCert, userCert, true);
								return true;
							}
						}
					}
				}
			} catch (Exception) {
				// certCache may already be filled by this point, so the chain is still logged
				// below even though the result is false.
				isAccepted = false;
			}

			// The chain is logged only on the fall-through and exception paths. Every early return
			// skips it.
			if (certCache != null) {
				LogCertificateChain(logger, certCache, true);
			}

			return isAccepted;
		}

		/// <summary>
		/// Builds one line from four values read from x, in the order shown in the format string.
		/// </summary>
		public static string DescribeCertificate(CertificateInfo x) {
			return StringUtil.Hx("Subject: {0} SubjectAltNames: {1} Issuer: {2} Expires: {3}", 
				new string[] {
					x.q(),
					x.H(),
					x.v(),
					x.C()
				});
		}

		protected virtual void OnCertificateReceived(ConnectionHandle3 context) {
		}

		protected internal ValueList serverCerts = new ValueList();

		protected internal ValueList clientCerts = new ValueList();

		protected internal bool checkCertificates = true;
		private bool active = true;
		/// <summary>
		/// Defaults to the shared NullCertValidator, whose ValidationFailed returns false.
		/// </summary>
		public CertValidatorBase Validator = NullCertValidator.Instance;

		/// <summary>
		/// Only CollectCertificate stores anything. The list is created on the first call and
		/// appends duplicates as they arrive. Every other callback does nothing.
		/// </summary>
		private sealed class CertificateCollector : ICertificateInfoEvents {
			private ItemList3<byte[]> certificates;

			public ItemList3<byte[]> GetCertificates() {
				return certificates;
			}

			public void OnCertificateStart(byte[] certData, string certType, string certFriendlyName, string subjectName, int trustResult, int revocationStatus) {
			}

			public void CollectCertificate(byte[] certData, string certType, string certFriendlyName, string subjectName, bool trusted) {
				if (certificates == null) {
					certificates = new ItemList3<byte[]>();
				}

				certificates.Add(certData);
			}

			public void OnStatus(int x, string y) {
			}

			public void OnSpan(string x, int page, string y, int z) {
			}

			public void OnName(string pinText) {
			}

			public void OnLabel(int e, string x, string y) {
			}
		}
	}

	internal abstract class SslComponentBase {
	}

	/// <summary>
	/// A singleton that always reports failure. ValidateCertificate writes reasons[0], so callers
	/// must pass a non-empty array and a non-null logger.
	/// </summary>
	internal class FailingCertValidator : CertValidatorBase {
		public static FailingCertValidator Instance = new FailingCertValidator();

		private FailingCertValidator() {
		}

		public void ValidateCertificate(ILogger logger, byte[] cer, object chain, bool[] reasons) {
			reasons[0] = false;
			logger.Log(1, LogCategory.j, "Cannot validate SSL connection due to configuration error. See the log for details.", new object[0]);
		}

		public bool ValidationFailed() {
			return true;
		}
	}

	/// <summary>
	/// Each method tests the runtime type in a fixed order and calls the first branch that matches.
	/// An object of any other type raises a plain Exception.
	/// </summary>
	internal class SslComponentDispatcher {
		/// <summary>
		/// Forwards s to the matched type's method and returns that method's string. This method
		/// accepts more types than either SetSetting overload.
		/// </summary>
		public static string GetSetting(object obj, string s) {
			if (obj is ConnectionHandle2)
				return ((ConnectionHandle2)obj).pX(s);
			if (obj is ConfigurationLoader)
				return ((ConfigurationLoader)obj).B(s);
			if (obj is xAE)
				return ((xAE)obj).G(s);
			if (obj is xMv)
				return ((xMv)obj).q(s);
			if (obj is xLs)
				return ((xLs)obj).P(s);
			if (obj is xLF)
				return ((xLF)obj).u(s);
			if (obj is xEy)
				return ((xEy)obj).u(s);
			if (obj is xgB)
				return ((xgB)obj).q(s);
			if (obj is SymmetricCipher)
				return ((SymmetricCipher)obj).R(s);
			if (obj is xLh)
				return ((xLh)obj).u(s);
			if (obj is xLB)
				return ((xLB)obj).G(s);
			if (obj is xLO)
				return ((xLO)obj).A(s);
			if (obj is xLy)
				return ((xLy)obj).L(s);
			if (obj is xLL)
				return ((xLL)obj).W(s);
			if (obj is xLE)
				return ((xLE)obj).L(s);
			if (obj is xLg)
				return ((xLg)obj).H(s);
			if (obj is xLN)
				return ((xLN)obj).P(s);
			if (obj is xLp)
				return ((xLp)obj).q(s);
			if (obj is xLj)
				return ((xLj)obj).i(s);
			if (obj is CertificateInfo)
				return ((CertificateInfo)obj).O(s);
			if (obj is xMh)
				return ((xMh)obj).A(s);
			if (obj is xMB)
				return ((xMB)obj).O(s);
			if (obj is xMO)
				return ((xMO)obj).i(s);
			if (obj is xMy)
				return ((xMy)obj).i(s);
			if (obj is xML)
				return ((xML)obj).u(s);
			if (obj is xME)
				return ((xME)obj).K(s);
			if (obj is xMg)
				return ((xMg)obj).A(s);
			if (obj is xMN)
				return ((xMN)obj).K(s);
			if (obj is xMs)
				return ((xMs)obj).L(s);
			if (obj is xMF)
				return ((xMF)obj).H(s);
			if (obj is xMp)
				return ((xMp)obj).R(s);
			if (obj is RandomSaltSource)
				return ((RandomSaltSource)obj).O(s);
			if (obj is xEh)
				return ((xEh)obj).i(s);
			if (obj is xEB)
				return ((xEB)obj).O(s);
			if (obj is xEO)
				return ((xEO)obj).u(s);
			if (obj is xEL)
				return ((xEL)obj).q(s);
			if (obj is xEE)
				return ((xEE)obj).L(s);
			if (obj is MessageDigest)
				return ((MessageDigest)obj).C(s);
			if (obj is xEN)
				return ((xEN)obj).R(s);
			if (obj is xEs)
				return ((xEs)obj).v(s);
			if (obj is xEF)
				return ((xEF)obj).K(s);
			if (obj is xEj)
				return ((xEj)obj).J(s);
			if (obj is xAh)
				return ((xAh)obj).v(s);
			if (obj is JsonParser)
				return ((JsonParser)obj).u(s);
			if (obj is xAO)
				return ((xAO)obj).u(s);
			if (obj is xAy)
				return ((xAy)obj).e(s);
			if (obj is xAL)
				return ((xAL)obj).K(s);
			if (obj is xAg)
				return ((xAg)obj).n(s);
			if (obj is xAN)
				return ((xAN)obj).P(s);
			if (obj is xAs)
				return ((xAs)obj).i(s);
			if (obj is xAF)
				return ((xAF)obj).u(s);
			if (obj is xAp)
				return ((xAp)obj).e(s);
			if (obj is xAj)
				return ((xAj)obj).H(s);
			if (obj is xAv)
				return ((xAv)obj).t(s);
			if (obj is xgh)
				return ((xgh)obj).R(s);
			if (obj is xgO)
				return ((xgO)obj).i(s);
			if (obj is Pbkdf2Generator)
				return ((Pbkdf2Generator)obj).A(s);
			if (obj is xgL)
				return ((xgL)obj).i(s);
			if (obj is xgE)
				return ((xgE)obj).J(s);
			if (obj is xgg)
				return ((xgg)obj).v(s);
			if (obj is xgN)
				return ((xgN)obj).uO(s);
			if (obj is xgs)
				return ((xgs)obj).m(s);
			if (obj is xgF)
				return ((xgF)obj).uE(s);
			if (obj is xgp)
				return ((xgp)obj).m(s);
			if (obj is xgj)
				return ((xgj)obj).K(s);
			if (obj is xgv)
				return ((xgv)obj).K(s);
			if (obj is xCh)
				return ((xCh)obj).v(s);
			if (obj is xCB)
				return ((xCB)obj).K(s);
			if (obj is xCO)
				return ((xCO)obj).J(s);
			if (obj is xCy)
				return ((xCy)obj).G(s);
			if (obj is xCL)
				return ((xCL)obj).e(s);
			if (obj is xCE)
				return ((xCE)obj).O(s);
			if (obj is xCg)
				return ((xCg)obj).u(s);
			if (obj is xCN)
				return ((xCN)obj).i(s);
			if (obj is xCs)
				return ((xCs)obj).X(s);
			if (obj is xCF)
				return ((xCF)obj).L(s);
			if (obj is xCp)
				return ((xCp)obj).hE(s);
			if (obj is xCj)
				return ((xCj)obj).SB(s);
			if (obj is xCv)
				return ((xCv)obj).i(s);
			if (obj is xNh)
				return ((xNh)obj).H(s);
			if (obj is TlsClientEngine)
				return ((TlsClientEngine)obj).J(s);
			if (obj is xNO)
				return ((xNO)obj).B(s);
			if (obj is xNy)
				return ((xNy)obj).W(s);
			if (obj is xNL)
				return ((xNL)obj).L(s);
			if (obj is xNE)
				return ((xNE)obj).X(s);
			if (obj is xNg)
				return ((xNg)obj).K(s);
			if (obj is xNN)
				return ((xNN)obj).C(s);
			if (obj is xNs)
				return ((xNs)obj).F(s);
			if (obj is xNF)
				return ((xNF)obj).H(s);
			if (obj is xNp)
				return ((xNp)obj).e(s);
			if (obj is xNj)
				return ((xNj)obj).H(s);
			if (obj is xNv)
				return ((xNv)obj).G(s);
			if (obj is xTh)
				return ((xTh)obj).K(s);
			if (obj is xTB)
				return ((xTB)obj).i(s);
			if (obj is xTO)
				return ((xTO)obj).K(s);
			if (obj is xTy)
				return ((xTy)obj).e(s);
			if (obj is XmlDomParser)
				return ((XmlDomParser)obj).Su(s);
			if (obj is xTE)
				return ((xTE)obj).i(s);
			if (obj is xTg)
				return ((xTg)obj).L(s);
			if (obj is xTN)
				return ((xTN)obj).y(s);
			if (obj is xTs)
				return ((xTs)obj).i(s);
			if (obj is xTF)
				return ((xTF)obj).i(s);
			if (obj is TextCompressor)
				return ((TextCompressor)obj).B(s);
			else
				throw new Exception("Object " + obj + " is not a configurable component");
		}

		/// <summary>
		/// Accepts fewer types than GetSetting. For example, a SymmetricCipher passes here to the
		/// exception even though GetSetting accepts it.
		/// </summary>
		public static void SetSetting(object obj, string cert) {
			if (obj is ConnectionHandle2)
				((ConnectionHandle2)obj).pW(cert);
			else if (obj is ConfigurationLoader)
				((ConfigurationLoader)obj).t(cert);
			else if (obj is xAE)
				((xAE)obj).e(cert);
			else if (obj is xMv)
				((xMv)obj).i(cert);
			else if (obj is xLs)
				((xLs)obj).K(cert);
			else if (obj is xLF)
				((xLF)obj).O(cert);
			else if (obj is xEy)
				((xEy)obj).O(cert);
			else if (obj is xgB)
				((xgB)obj).i(cert);
			else if (obj is xLh)
				((xLh)obj).G(cert);
			else if (obj is xLB)
				((xLB)obj).e(cert);
			else if (obj is xLO)
				((xLO)obj).K(cert);
			else if (obj is xLy)
				((xLy)obj).H(cert);
			else if (obj is xLL)
				((xLL)obj).v(cert);
			else if (obj is xLE)
				((xLE)obj).H(cert);
			else if (obj is xLN)
				((xLN)obj).K(cert);
			else if (obj is xLp)
				((xLp)obj).i(cert);
			else if (obj is xMh)
				((xMh)obj).m(cert);
			else if (obj is xML)
				((xML)obj).O(cert);
			else if (obj is xEO)
				((xEO)obj).G(cert);
			else if (obj is xEL)
				((xEL)obj).i(cert);
			else if (obj is xAN)
				((xAN)obj).K(cert);
			else if (obj is xAF)
				((xAF)obj).G(cert);
			else if (obj is xAv)
				((xAv)obj).m(cert);
			else if (obj is xgg)
				((xgg)obj).C(cert);
			else if (obj is xgs)
				((xgs)obj).i(cert);
			else if (obj is xgF)
				((xgF)obj).uJ(cert);
			else if (obj is xgp)
				((xgp)obj).i(cert);
			else if (obj is xCy)
				((xCy)obj).P(cert);
			else if (obj is xCL)
				((xCL)obj).A(cert);
			else if (obj is xCg)
				((xCg)obj).v(cert);
			else if (obj is xCs)
				((xCs)obj).A(cert);
			else if (obj is xCp)
				((xCp)obj).hd(cert);
			else if (obj is xNO)
				((xNO)obj).u(cert);
			else if (obj is xNy)
				((xNy)obj).v(cert);
			else if (obj is xNv)
				((xNv)obj).H(cert);
			else if (obj is xTN)
				((xTN)obj).m(cert);
			else 
				throw new Exception("Object " + obj + " is not an SSL-enabled component");
		}

		/// <summary>
		/// Accepts the same types, in the same order, as the single-argument overload.
		/// </summary>
		public static void SetSetting(object obj, int certType, String ServerCertEncoded, string password, string Subject) {
			if (obj is ConnectionHandle2)
				((ConnectionHandle2)obj).O(certType, ServerCertEncoded, password, Subject);
			else if (obj is ConfigurationLoader)
				((ConfigurationLoader)obj).K(certType, ServerCertEncoded, password, Subject);
			else if (obj is xAE)
				((xAE)obj).v(certType, ServerCertEncoded, password, Subject);
			else if (obj is xMv)
				((xMv)obj).O(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLs)
				((xLs)obj).i(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLF)
				((xLF)obj).K(certType, ServerCertEncoded, password, Subject);
			else if (obj is xEy)
				((xEy)obj).A(certType, ServerCertEncoded, password, Subject);
			else if (obj is xgB)
				((xgB)obj).u(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLh)
				((xLh)obj).O(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLB)
				((xLB)obj).u(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLO)
				((xLO)obj).K(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLy)
				((xLy)obj).v(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLL)
				((xLL)obj).v(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLE)
				((xLE)obj).v(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLN)
				((xLN)obj).C(certType, ServerCertEncoded, password, Subject);
			else if (obj is xLp)
				((xLp)obj).O(certType, ServerCertEncoded, password, Subject);
			else if (obj is xMh)
				((xMh)obj).C(certType, ServerCertEncoded, password, Subject);
			else if (obj is xML)
				((xML)obj).G(certType, ServerCertEncoded, password, Subject);
			else if (obj is xEO)
				((xEO)obj).H(certType, ServerCertEncoded, password, Subject);
			else if (obj is xEL)
				((xEL)obj).i(certType, ServerCertEncoded, password, Subject);
			else if (obj is xAN)
				((xAN)obj).O(certType, ServerCertEncoded, password, Subject);
			else if (obj is xAF)
				((xAF)obj).i(certType, ServerCertEncoded, password, Subject);
			else if (obj is xAv)
				((xAv)obj).H(certType, ServerCertEncoded, password, Subject);
			else if (obj is xgg)
				((xgg)obj).i(certType, ServerCertEncoded, password, Subject);
			else if (obj is xgs)
				((xgs)obj).i(certType, ServerCertEncoded, password, Subject);
			else if (obj is xgF)
				((xgF)obj).u(certType, ServerCertEncoded, password, Subject);
			else if (obj is xgp)
				((xgp)obj).A(certType, ServerCertEncoded, password, Subject);
			else if (obj is xCy)
				((xCy)obj).i(certType, ServerCertEncoded, password, Subject);
			else if (obj is xCL)
				((xCL)obj).P(certType, ServerCertEncoded, password, Subject);
			else if (obj is xCg)
				((xCg)obj).C(certType, ServerCertEncoded, password, Subject);
			else if (obj is xCs)
				((xCs)obj).i(certType, ServerCertEncoded, password, Subject);
			else if (obj is xCp)
				((xCp)obj).K(certType, ServerCertEncoded, password, Subject);
			else if (obj is xNO)
				((xNO)obj).K(certType, ServerCertEncoded, password, Subject);
			else if (obj is xNy)
				((xNy)obj).K(certType, ServerCertEncoded, password, Subject);
			else if (obj is xNv)
				((xNv)obj).e(certType, ServerCertEncoded, password, Subject);
			else if (obj is xTN)
				((xTN)obj).O(certType, ServerCertEncoded, password, Subject);
			else
				throw new Exception("Object " + obj + " is not an SSL-enabled component");
		}

		/// <summary>
		/// Nothing is applied when StringUtil.aYV(cert) holds. When StringUtil.SD("*", cert) holds,
		/// both SetSetting attempts are skipped and only the SSLServerCACerts setting is sent.
		/// </summary>
		public static void ApplyServerCert(object obj, string cert, ILogger logger) {
			if (StringUtil.aYV(cert)) {
				return;
			}

			bool storeServer = StringUtil.SD("*", cert);
			bool usedFilename = false;

			if (!storeServer) {
				// When StringUtil.aaN(cert) holds, cert is first passed as is to the
				// single-argument SetSetting. The encoded form is tried only if that call did not
				// succeed.
				if (StringUtil.aaN(cert)) {
					try {
						SetSetting(obj, cert);
						usedFilename = true;
					} catch (Exception e) {
						if (logger != null) {
							logger.Log(4, LogCategory.j, "SSLServerCert File: {0}", new object[] { StringUtil.aMI(e) });
						}
					}
				}

				if (!usedFilename) {
					try {
						// The fallback passes type 9, an empty password and subject "*". Any
						// failure is logged at level 4 and not rethrown.
						SetSetting(obj, 9, StringUtil.A(cert, false), "", "*");
					} catch (Exception e) {
						if (logger != null) {
							logger.Log(4, LogCategory.j, "SSLServerCert Encoded: {0}", new object[] { StringUtil.aMI(e) });
						}
					}
				}
			}

			// This runs for every cert that gets past the first check, whether or not the earlier
			// attempts succeeded. Failures are logged but not thrown.
			try {
				GetSetting(obj, "SSLServerCACerts=" + StringUtil.A(cert, false));
			} catch (Exception e) {
				if (logger != null) {
					logger.Log(4, LogCategory.j, "SSLServerCACert: {0}", new object[] { StringUtil.aMI(e) });
				}
			}
		}

		/// <summary>
		/// Returns NullCertValidator for any argument, null included. The overload below does the
		/// same.
		/// </summary>
		public static CertValidatorBase ValidatorFor(ConnectionInfo cursor) {
			return NullCertValidator.Instance;
		}

		public static CertValidatorBase ValidatorFor(IDataConnection connection) {
			return NullCertValidator.Instance;
		}
	}

	/// <summary>
	/// A character state machine. The buffer is created with this parser as its ITextSink, and
	/// WriteBlock passes each character to ProcessChar. Lines before the first section may hold '#'
	/// comments or include and includedir commands. Inside sections, lines take the form tag =
	/// value, and '{' and '}' open and close nested anonymous sections.
	/// </summary>
	internal sealed class ConfigFileParser : ITextSink {
		private const int STATE_LINE_START = 0;
		private const int STATE_SECTION_NAME = 1;
		private const int STATE_IN_VALUE = 2;
		private const int STATE_IN_TAG = 3;
		private const int STATE_END_OF_TAG = 4;
		private const int STATE_EXPECT_VALUE = 5;
		private const int STATE_COMMENT = 6;
		private const int STATE_COMMENT2 = 7;
		private const int STATE_COMMAND_NAME = 8;
		private const int STATE_INCLUDE_NAME = 9;
		private const int STATE_INCLUDEDIR_NAME = 10;
		private const int STATE_COMMANDBAD = 11;

		/// <summary>
		/// Lives across WriteBlock calls, so a token split between two blocks carries on where it
		/// stopped.
		/// </summary>
		private int parseState;
		private ParserListener listener;
		private CharBuffer buffer;
		private TextBuilder text;
		/// <summary>
		/// Stays -1 until the first [name] header. From then on, a new header or the end of the
		/// stream closes the previous section first.
		/// </summary>
		private int sectionIndex;
		/// <summary>
		/// Created lazily and shared by reference with child parsers, so a directory added in one
		/// of them is visible to all.
		/// </summary>
		private ItemList3<string> includeDirs;
		/// <summary>
		/// Set by "%{" so that the next '}' is kept as value text instead of closing a section.
		/// </summary>
		private bool escaped;
		/// <summary>
		/// Read only when building the error message for a tag that is not followed by '='.
		/// </summary>
		private string currentTag = "";

		public ConfigFileParser(ParserListener envProvider) {
			listener = envProvider;

			buffer = new CharBuffer(1024, this);
			parseState = STATE_LINE_START;
			sectionIndex = -1;
			text = new TextBuilder(100);
		}

		public void AddIncludeDir(string dir) {
			if (includeDirs == null) {
				includeDirs = new ItemList3<string>();
			}

			includeDirs.Add(dir);
		}

		/// <summary>
		/// Fail throws if either file check is false, so nothing is parsed. The directory taken
		/// from H() is added as an include directory, so includes without a path are looked up
		/// there.
		/// </summary>
		public void ParseFile(string filename) {
			FileInfoReader file = new FileInfoReader(filename);
			if (!file.L() || !file.Hr()) {
				Fail("Unable to open the file '" + filename + "'");
			}

			file = new FileInfoReader(filename).W();
			string dir = file.H();
			if (dir != null && dir.Length > 0) {
				AddIncludeDir(dir);
			}

			ParseFileContents(filename);
		}

		/// <summary>
		/// Reads 1024-byte chunks until m returns -1. After the loop, a value still pending in
		/// STATE_EXPECT_VALUE is flushed: for example, text ending in "a=1" with no final newline
		/// still reports "1". At most one open section is then closed.
		/// </summary>
		public void ParseStream(ReadableStream f) {
			byte[] buf = new byte[1024];

			int numRead = -1;

			while ((numRead = f.m(buf)) > -1) {
				buffer.i(buf, 0, numRead);
			}

			if (text.R() > 0) {
				int state = parseState;

				if (state == STATE_EXPECT_VALUE) {
					SetTagValue(text.ToString());
					text.J(0);

					parseState = STATE_IN_VALUE;
				}
			}

			if (sectionIndex>-1) {
				EndSection();
			}
		}

		/// <summary>
		/// The reader is closed in finally, including when Fail throws during parsing.
		/// </summary>
		public void ParseFileContents(string an) {
			FileReader l = new FileReader(an);

			try {
				ParseStream(l);
			}
			finally {
				l.aMw();
			}
		}

		public void ProcessChar(char c) {
			switch (parseState) {
			// Blank lines are skipped here. Any character other than '[' or '#' starts a command
			// name.
			case STATE_LINE_START:
				if (IsWhitespace(c)) {
					return;
				}

				if ('[' == c) {
					parseState = STATE_SECTION_NAME;
				}
				else if ('#' == c) {
					parseState = STATE_COMMENT;
				}
				else {
					text.acM(c);
					parseState = STATE_COMMAND_NAME;
				}
				break;

			// Everything up to ']' is collected, spaces and newlines included. For example, "[db]"
			// closes the previous section if there was one, then opens "db".
			case STATE_SECTION_NAME:
				if (']' == c) {
					if (sectionIndex>-1) {
						EndSection();
					}

					sectionIndex++;

					StartSection(text.ToString());
					text.J(0);

					parseState = STATE_IN_VALUE;
				} else {
					text.acM(c);
				}
				break;

			case STATE_IN_VALUE:
				if (IsWhitespace(c)) {
					return;
				}

				// This check also runs on every input character, not just at the start of a line.
				// The text buffer is empty in this state, so a '#' is taken as a comment.
				if ('#' == c && text.R() == 0) {
					parseState = STATE_COMMENT2;
				}
				else if ('[' == c) {
					parseState = STATE_SECTION_NAME;
				} else if ('}' == c) {
					EndSection();
					parseState = STATE_IN_VALUE;
				}
				else {
					text.acM(c);
					parseState = STATE_IN_TAG;
				}
				break;

			// For example, "host=x" reports tag "host" at '='. A blank ends the tag and waits for
			// '='. A newline inside the tag fails.
			case STATE_IN_TAG:
				if (IsNewline(c)) {
					Fail("Invalid format. It expects no EOL in tag name.");
				}

				if ('=' == c) {
					StartTag(text.ToString());
					text.J(0);

					parseState = STATE_EXPECT_VALUE;
				}
				else if (IsBlank(c)) {
					StartTag(text.ToString());
					text.J(0);

					parseState = STATE_END_OF_TAG;
				}
				else {
					text.acM(c);
				}
				break;

			// Only blanks may come before '='. For example, "host x" fails, and the message
			// includes the current tag.
			case STATE_END_OF_TAG:
				if (IsBlank(c)) {
					return;
				}

				if ('=' == c) {
					parseState = STATE_EXPECT_VALUE;
				}
				else {
					Fail("Invalid format. It expects a '=' but found '" + c.ToString() + "'. Tag is: " + currentTag);
				}
				break;

			// Leading blanks are skipped. After that, blanks are kept, so "a = 1 " yields the
			// value "1 ".
			case STATE_EXPECT_VALUE:
				if (IsBlank(c) && text.R() == 0) {
					return;
				}

				// For example, "v=%{a}" produces the value "%{a}": the '%' is kept, and the '{'
				// and '}' are stored as text. A bare '{' instead opens a nested section under the
				// tag just read.
				if ('{' == c) {
					if (text.R() > 0) {
						char prev = text.v(text.R()-1);

						if ('%' == prev) {
							escaped = true;

							text.acM(c);

							break;
						}
					}

					StartSection(null);
					parseState = STATE_IN_VALUE;
				}
				else if ('}' == c) {
					if (escaped) {
						text.acM(c);
						escaped = false;
						break;
					}

					EndSection();
					parseState = STATE_IN_VALUE;
				}
				else if (IsNewline(c)) {
					// With CRLF endings, '\r' ends the value here. The '\n' that follows is then
					// skipped as whitespace in STATE_IN_VALUE.
					SetTagValue(text.ToString());
					text.J(0);

					parseState = STATE_IN_VALUE;
				}
				else {
					text.acM(c);
				}
				break;

			// Returns to line-start mode. STATE_COMMENT2, below, returns to value mode, so a
			// comment inside a section does not leave it.
			case STATE_COMMENT:
				if (IsNewline(c)) {
					parseState = STATE_LINE_START;
				}
				break;

			case STATE_COMMENT2:
				if (IsNewline(c)) {
					parseState = STATE_IN_VALUE;
				}
				break;

			case STATE_COMMAND_NAME:
				if (IsBlank(c)) {
					string command = text.ToString();
					text.J(0);

					// "includedir" is tested before "include". Any other command name skips to the
					// end of the line.
					if (StringHelper2.q(command, "includedir")) {
						parseState = STATE_INCLUDEDIR_NAME;
					} else if (StringHelper2.q(command, "include")) {
						parseState = STATE_INCLUDE_NAME;
					} else {
						parseState = STATE_COMMANDBAD;
					}
				} else if (IsNewline(c)) {
					// A command name must be followed by a blank. A newline straight after the
					// name fails.
					Fail("Invalid 'include' command. It expects a filename.");
				} else {
					text.acM(c);
				}
				break;

			// Every non-newline character is appended. Extra blanks after the first one are kept,
			// so "include  a.cnf" asks for " a.cnf".
			case STATE_INCLUDE_NAME:
				if (IsNewline(c)) {
					string filename = text.ToString();
					text.J(0);

					IncludeFile(filename);

					parseState = STATE_LINE_START;
				}
				else {
					text.acM(c);
				}
				break;

			case STATE_INCLUDEDIR_NAME:
				if (IsNewline(c)) {
					string dir = text.ToString();
					text.J(0);

					IncludeDir(dir);

					parseState = STATE_LINE_START;
				}
				else {
					text.acM(c);
				}
				break;

			//Ignore
			case STATE_COMMANDBAD:
				if (IsNewline(c)) {
					// After an unknown command, parsing continues in value mode, not line-start
					// mode.
					parseState = STATE_IN_VALUE;
				}
				break;

			default:
				break;
			}
		}

		/// <summary>
		/// end is an exclusive index, not a length. A null array is ignored.
		/// </summary>
		public void WriteBlock(char[] cbuf, int off, int end) {
			if (cbuf != null) {
				for (int i = off; i < end; i++) {
					ProcessChar(cbuf[i]);
				}
			}
		}

		/// <summary>
		/// Throws a plain Exception that the parser does not catch, which stops the whole parse,
		/// including any parent parser.
		/// </summary>
		private static void Fail(string message) {
			throw new Exception(message);
		}

		private void StartSection(string section) {
			if (listener != null) {
				listener.OpenSection(section);
			}
		}


		private void EndSection() {
			if (listener != null) {
				listener.CloseSection();
			}
		}

		/// <summary>
		/// currentTag is updated only when a listener exists, so error messages without a listener
		/// show an empty tag.
		/// </summary>
		private void StartTag(string tag) {
			if (listener != null) {
				listener.PushSectionName(tag);

				currentTag = tag;
			}
		}

		private void SetTagValue(string tagValue) {
			if (listener != null) {
				listener.AddRelation(tagValue);
			}
		}

		/// <summary>
		/// When aYV holds for fd.H() and include directories are known, each directory is joined
		/// with G() in order. The first one for which L() is true replaces fd. A target that fails
		/// L() or C() is skipped silently.
		/// </summary>
		private void IncludeFile(string filename) {
			FileInfoReader fd = new FileInfoReader(filename);
			string basename = fd.G();
			if (StringUtil.aYV(fd.H()) && (includeDirs != null)) {
				for(int i = 0; i < includeDirs.Sl(); i++) {
					FileInfoReader wd = new FileInfoReader(StringUtil.O(includeDirs.Mr(i), basename));
					if (wd.L()) {
						fd = wd;
						break;
					}
				}
			}

			if (fd.L() && !fd.C()) {
				try {
					CreateChild().ParseFileContents(fd.J());
				} finally {
					// The child parser has its own state. Resetting the parent afterwards makes it
					// resume in line-start mode, even if the child threw.
					parseState = STATE_LINE_START;
				}
			}
		}

		private void IncludeDir(string dirname) {
			FileInfoReader dir = new FileInfoReader(dirname);
			if (dir.L() && dir.C()) {
				// Each entry returned by HY() goes through IncludeFile, so entries that fail
				// IncludeFile's checks are skipped there.
				string[] files = dir.HY();

				if (files!=null) {
					for(int i=0; i < files.Length; i++) {
						IncludeFile(files[i]);
					}
				}
			}
		}


		/// <summary>
		/// The child starts with fresh state and sectionIndex -1 but shares the listener and the
		/// include directory list, so its sections are reported to the same listener.
		/// </summary>
		private ConfigFileParser CreateChild() {
			ConfigFileParser wh = new ConfigFileParser(listener);
			wh.includeDirs = includeDirs;
			return wh;
		}

		/// <summary>
		/// Blanks are space and tab. Newlines are '\r' and '\n'. Any other control character counts
		/// as content.
		/// </summary>
		private static bool IsWhitespace(char a) {
			return (IsBlank(a) || IsNewline(a));
		}

		private static bool IsBlank(char a) {
			return ' ' == a || '\t' == a;
		}

		private static bool IsNewline(char a) {
			return '\r' == a || '\n' == a;
		}
	}
}
