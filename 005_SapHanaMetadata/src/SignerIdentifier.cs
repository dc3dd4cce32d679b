using System.Security.Cryptography.X509Certificates;

namespace SapHana.Metadata {
	/// <summary>Who signs: the loaded certificate (with its private key), its issuer and serial number, and its subject key identifier.</summary>
	internal sealed class SignerIdentifier {
		internal X509Certificate2 Certificate;
		internal byte[] IssuerAndSerial;
		internal byte[] KeyIdentifier;
	}
}
