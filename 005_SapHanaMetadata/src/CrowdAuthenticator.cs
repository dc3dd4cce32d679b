/*
 * Obtains a SAML assertion from a Crowd server in three ordered steps that share one
 * RequestSettings instance. First it reads the Crowd cookie configuration with the application's
 * Basic credentials and keeps its name field. Next it creates a Crowd session for the SSO user,
 * which yields a user token and an expiry. Last it puts an encoded SAML AuthnRequest into the
 * SSOLoginUrl query, fetches that URL with both tokens and pulls the SAMLResponse from the
 * returned HTML. Each step overwrites the shared settings' URL and credential value, so the order
 * in GetAssertion must be kept.
 */
using SapHana.Metadata;
using System;

namespace SapHana.Metadata
{
    class CrowdAuthenticator : IAuthenticator
    {
        private readonly DataConnection connection;
        private readonly ConnectionHandle3 handle;
        private readonly ConnectionInfo ssoInfo;

        private RequestSettings settings;
        private AttributeTable cookies;
        private long expireTime;

        /**
         * Retrieves the SAML assertion from Crowd IDP
         * 
         * @return SAML assertion
         */
        public string GetAssertion(ConnectionHandle3 connectionHandle)
        {
            // The cookie-name step runs first because it also requires AppName and AppPassword
            // before any user credentials are sent.
            string idpToken = getIpdTokenFromSAMLRequest();
            string userToken = getIpdTokenFromIpdSSO();

            return StringUtil.ajI(getIpdAssertion(idpToken, userToken));
        }

        private string getIpdAssertion(string idpToken, string userToken)
        {
            string PINGSSO_SAML_REQUEST_XML = "<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" Version=\"2.0\" IssueInstant=\"{1}\" Destination=\"{2}\" ProtocolBinding=\"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST\" AssertionConsumerServiceURL=\"{3}\"><saml:Issuer>{4}</saml:Issuer></samlp:AuthnRequest>";

            string issueInstant = DateTimeValue.J().aaS("yyyy-MM-dd'T'HH:mm:ssZ");
            issueInstant = StringUtil.Sy(this.ssoInfo.Zo("SamlInstant"), issueInstant);

            // Array positions line up with the template's numbered placeholders: {1} is
            // IssueInstant, {2} is the Destination from SSOLoginUrl, {3} is the consumer URL drawn
            // from SSOExchangeUrl or ACSUrl, and {4} is the Issuer from the SSO url value.
            string requestXml = StringUtil.Hx(PINGSSO_SAML_REQUEST_XML, new string[] { StringUtil.C(), issueInstant, this.ssoInfo.Zo("SSOLoginUrl"),
                    StringUtil.Sy(this.connection.GetConnectionProperty("SSOExchangeUrl"), this.ssoInfo.Zo("ACSUrl")), ssoInfo.Zo("url") });

            // The XML passes through TextCompressor and then StringUtil.ajU, and the result is run
            // through StringUtil.aYh again as it is appended after ?SAMLRequest=.
            TextCompressor deflater = new TextCompressor();
            deflater.C(0);
            deflater.D(requestXml);
            deflater.u();
            string encodedRequest = StringUtil.ajU(deflater.q());

            string ipdLoginUrl = this.ssoInfo.Zo("SSOLoginUrl") + "?SAMLRequest=" + StringUtil.aYh(encodedRequest);
            this.settings.sV(ipdLoginUrl);
            this.settings.cs(null);
            this.settings.K(idpToken, userToken); // SAMLRequest through HTTP GET is necessary

            HttpRequest httpMessage = new HttpRequest(this.settings);
            string responseString = new SessionSignOnHttpClient().Get(httpMessage);
            this.cookies = httpMessage.GetCookies(); // clone cookies for backend connection through SAML

            return SamlExtractor.ExtractSamlResponse(responseString);
        }

        private string getIpdTokenFromIpdSSO()
        {
            JsonPathObjectBuilder json_builder = new JsonPathObjectBuilder();
            json_builder.L("/json/username", ssoInfo.Zo("SSOUser"), JsonValueKinds<ScopeNode>.igb);
            json_builder.L("/json/password", ssoInfo.Zo("SSOPassword"), JsonValueKinds<ScopeNode>.igb);

            // Both Crowd REST endpoints are built on getDomain's prefix of SSOLoginUrl, so any
            // path in that URL is dropped.
            this.settings.sV(getDomain(ssoInfo.Zo("SSOLoginUrl")) + "/crowd/rest/usermanagement/1/session");
            // The application's credentials go in the Basic value and the user's credentials in
            // the JSON body.
            this.settings.cs("Basic " + StringUtil.ajg(StringUtil.Sy(ssoInfo.Zo("AppName"), connection.GetConnectionProperty("SSOAppName")) + ":"
                                                + StringUtil.Sy(ssoInfo.Zo("AppPassword"), connection.GetConnectionProperty("SSOAppPassword"))));
            HttpRequest httpMessage = new HttpRequest(this.settings);
            httpMessage.SetSourceUrl(json_builder.ToString());

            string response = new SessionSignOnHttpClient().Post(httpMessage);

            // expiry-date must parse as a long, and long.Parse throws on a missing or non-numeric
            // value, which aborts the whole sign-in.
            this.expireTime = long.Parse(getTextFromJson(response, "expiry-date"));

            return getTextFromJson(response, "token");
        }

        private string getIpdTokenFromSAMLRequest()
        {
            string appName = StringUtil.Sy(ssoInfo.Zo("AppName"), connection.GetConnectionProperty("SSOAppName"));
            string appPassword = StringUtil.Sy(ssoInfo.Zo("AppPassword"), connection.GetConnectionProperty("SSOAppPassword"));

            // Both app credentials are checked before any request, so a missing one fails with a
            // CROWD-coded message rather than an HTTP error.
            if (StringUtil.aYV(appName))
            {
                throw SsoErrorResources.CreateException("CROWD", "AppName is required in SSOProperties when using CROWD auth scheme!");
            }

            if (StringUtil.aYV(appPassword))
            {
                throw SsoErrorResources.CreateException("CROWD", "AppPassword is required in SSOProperties when using CROWD auth scheme!");
            }

            this.settings.sV(getDomain(this.ssoInfo.Zo("SSOLoginUrl")) + "/crowd/rest/usermanagement/1/config/cookie");
            this.settings.cs("Basic " + StringUtil.ajg(appName + ":" + appPassword));

            HttpRequest httpMessage = new HttpRequest(this.settings);

            string response = new SessionSignOnHttpClient().Get(httpMessage);

            return getTextFromJson(response, "name");
        }

        private string getTextFromJson(string sJson, string sAttr)
        {
            // The JSON is read under the /json root, and sAttr is taken from entry 0 of the
            // extractor's result.
            JsonRowExtractor jsonStringParser = new JsonRowExtractor(this.handle);
            jsonStringParser.u(true);
            jsonStringParser.G(null, "/json", true);
            jsonStringParser.O(sJson);
            return jsonStringParser.A().Mr(0).Zo(sAttr);
        }

        /// <summary>
        /// A failure to parse sUrl is swallowed and yields an empty prefix, so the callers' Crowd
        /// URLs then begin with the bare path.
        /// </summary>
        private static string getDomain(string sUrl)
        {
            string sDomain = "";
            try
            {
                UrlParts urlObj = new UrlParts(sUrl);
                sDomain = urlObj.y() + "://" + urlObj.u() + ":" + urlObj.e();
            }
            catch (Exception ) { }

            return sDomain;
        }
    }
}
