namespace SapHana.Metadata
{
	/// <summary>Events of CertificateInfo: each certificate found when a store is listed.</summary>
	internal interface ICertificateInfoEvents
	{
		void CollectCertificate(byte[] certData, string certType, string certFriendlyName, string subjectName, bool trusted);
	}
}
