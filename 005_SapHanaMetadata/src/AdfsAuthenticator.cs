/*
 * Obtains a SAML assertion from an ADFS identity provider through its IdP-initiated sign-on page
 * for the configured relying party. GetAssertion takes one of two paths. When no IdP user name and
 * password are set, it sends a Negotiate GET as the current Windows identity. Otherwise it sends a
 * forms-authentication POST that carries the credentials. Both paths build request settings from
 * the connection, target GetSignOnUrl, send through SignOnHttpClient, reset the HttpRequest in a
 * finally block and pass the HTML reply to SamlExtractor.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
    /// <summary>
    ///     ADFS: ADFS service provider
    /// </summary>
    class AdfsAuthenticator : IAuthenticator
    {
        private readonly string userName;
        private readonly string password;
        private readonly string idpUrl;
        private readonly string relyingParty;
        private readonly DataConnection connection;

        /**
         * Retrieves the SAML assertion from ADFS IDP
         * 
         * @return SAML assertion
         */
        public string GetAssertion(ConnectionHandle3 handle)
        {
            // Both credentials must fail the check; if only one is set, the form path runs and
            // posts whatever the other one holds.
            if (StringUtil.aYV(userName) && StringUtil.aYV(password))
            {
                // IdPUser and IdPPassword are empty: use integrated Windows authentication.
                return GetSamlAssertionByIntegratedAuth();
            }

            return GetSamlAssertionByFormSubmit();
        }

        private string GetSamlAssertionByFormSubmit()
        {
            RequestSettings settings = AuthModeChecker.KE(connection);
            settings.cs(null);
            settings.ci("application/x-www-form-urlencoded");
            settings.sV(GetSignOnUrl());
            settings.Gf(1);
            settings.VG(true);
            settings.Cm().Add("Password");

            HttpRequest httpMessage = new HttpRequest(settings, false);
            // AuthMethod is always FormsAuthentication here, whatever the connection is configured
            // with.
            httpMessage.AddFormPart("UserName", this.userName);
            httpMessage.AddFormPart("Password", password);
            httpMessage.AddFormPart("AuthMethod", "FormsAuthentication");
            string response;
            try
            {
                response = new SignOnHttpClient().Post(httpMessage);
            }
            finally
            {
                // Reset runs even when Post throws, so the request that carried the password is
                // reset before the exception propagates.
                httpMessage.Reset();
            }

            // The extractor looks in the reply for an input named SAMLResponse and returns its
            // value, and throws CryptoException when it finds none.
            string SAMLResponse = SamlExtractor.ExtractSamlResponse(response);
            if (StringUtil.aYV(SAMLResponse))
            {
                throw new EvaluationException(string.Empty, "Failed to parse SAML assertion response.");
            }

            return SAMLResponse;
        }

        private string GetSamlAssertionByIntegratedAuth()
        {
            RequestSettings settings = AuthModeChecker.KE(connection);
            settings.sV(GetSignOnUrl());

            string SAMLResponse = SamlExtractor.ExtractSamlResponse(SendNegotiateRequest(settings));
            if (StringUtil.aYV(SAMLResponse))
            {
                throw new EvaluationException(string.Empty, "Failed to parse SAML assertion response.");
            }

            return SAMLResponse;
        }

        /// <summary>
        /// relyingParty passes through StringUtil.aYh before it becomes the loginToRp query value,
        /// while idpUrl is concatenated unchanged.
        /// </summary>
        private string GetSignOnUrl()
        {
            // IDP-initiated sign-on page for the relying party
            return idpUrl + "/adfs/ls/IdpInitiatedSignOn.aspx?loginToRp=" + StringUtil.aYh(relyingParty);
        }

        private string SendNegotiateRequest(RequestSettings settings)
        {
            // Negotiate is requested with a fixed browser-style User-Agent, and two extra settings
            // are passed: PreAuthenticate=true and the UsePlatformSecurityAPI connection property,
            // which is run through StringUtil.St with true as its second argument.
            settings.Gf(1);
            settings.cG("Negotiate");
            settings.sN("Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 10.0; WOW64; Trident/7.0; .NET4.0C; .NET4.0E)");
            settings.cX("UsePlatformSecurityAPI=" + StringUtil.aYr(StringUtil.St(connection.GetConnectionProperty("UsePlatformSecurityAPI"), true)));
            settings.cX("PreAuthenticate=true");

            HttpRequest httpMessage = new HttpRequest(settings, false);
            try
            {
                string response = new SignOnHttpClient().Get(httpMessage);
                return response;
            }
            finally
            {
                httpMessage.Reset();
            }
        }
    }
}
