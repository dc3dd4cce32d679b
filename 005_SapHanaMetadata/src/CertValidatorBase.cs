using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>SSL server certificate policy: may veto a certificate (reasons[0] is the accept flag).</summary>
	internal interface CertValidatorBase
	{
		void ValidateCertificate(ILogger logger, byte[] cer, object chain, bool[] reasons);
		bool ValidationFailed();
	}
}
