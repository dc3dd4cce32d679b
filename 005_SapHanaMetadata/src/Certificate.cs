using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A certificate given to a component: either encoded (PEM or base64 DER, read here; pW is its
	/// subject) or by store type, store (a name, path or blob, as text or bytes), password and
	/// subject (kept as given; pW is that subject).
	/// </summary>
	internal class Certificate
	{
		public readonly int StoreType;
		public readonly byte[] Store;
		public readonly string Password;
		private readonly string subject;

		public Certificate(string encoded)
		{
			if (string.IsNullOrEmpty(encoded))
			{
				throw new ArchiveException(1000, "The encoded certificate is empty.");
			}
			try
			{
				using (X509Certificate2 certificate = encoded.Contains("-----BEGIN") ? X509Certificate2.CreateFromPem(encoded) : X509CertificateLoader.LoadCertificate(Convert.FromBase64String(encoded.Trim())))
				{
					subject = certificate.Subject;
				}
			}
			catch (Exception error) when (error is CryptographicException || error is FormatException)
			{
				throw new ArchiveException(error, 1000, "Invalid certificate: " + error.Message);
			}
			StoreType = 99;
			Store = Encoding.UTF8.GetBytes(encoded);
			Password = "";
		}

		public Certificate(int storeType, string store, string password, string subject)
			: this(storeType, Encoding.UTF8.GetBytes(store ?? ""), password, subject)
		{
		}

		public Certificate(int storeType, byte[] store, string password, string subject)
		{
			StoreType = storeType;
			Store = store ?? new byte[0];
			Password = password ?? "";
			this.subject = subject ?? "";
		}

		public string pW()
		{
			return subject;
		}
	}
}
