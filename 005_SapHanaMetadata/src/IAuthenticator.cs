namespace SapHana.Metadata
{
	/// <summary>
	/// Marks the sign-on providers (ADFS, Okta, OneLogin, PingFederate, Crowd, CyberArk, SAML)
	/// that get the assertion or token a connection signs on with.
	/// </summary>
	internal interface IAuthenticator
	{
	}
}
