/*
 * Signs in to Okta's authn API with a user name and password, handles an MFA challenge when one is
 * returned, and trades the session token for the SAMLResponse found on the app embed link page.
 * GetAssertion calls Authenticate first, then VerifyFactor only when no session token came back,
 * then GetSamlResponse. All three reuse one RequestSettings from CreateRequestSettings, and
 * SendApiRequest overwrites its URL and authorization for each call. An assertion obtained through
 * MFA is stored in the connection's SessionCache under OKTA_SAML_RESPONSE, and later calls that
 * find it there return it directly.
 */
namespace SapHana.Metadata
{
    /// <summary>
	/// Represents an OKTA SSO service provider.
	/// </summary>
    class OktaAuthenticator : IAuthenticator
    {
        private readonly string oktaDomain;

        private readonly string apiToken;

        private readonly string loginUrl;

        private readonly string password;

        private readonly string mfaType;

        private readonly DataConnection connection;

        private DateTimeValue expiresAt;

        private readonly string userName;

        private readonly string mfaPassCode;

        private readonly bool rememberDevice;

        /// <summary>
        /// Initializes a new instance of the <see cref="OktaAuthenticator"/> class.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        public OktaAuthenticator(DataConnection connectionProperties) : this(new SsoSettings(connectionProperties).GetLoginUrl(LoginUrlKind.App), connectionProperties)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OktaAuthenticator"/> class.
        /// </summary>
        /// <param name="loginUrl">The login URL.</param>
        /// <param name="connectionProperties">The connection properties.</param>
        public OktaAuthenticator(string loginUrl, DataConnection connectionProperties)
        {
            // Checks run in this order: the login URL must be present, it is then parsed for the
            // domain, then the user name and password are required; the MFA settings are read last
            // and are never rejected.
            this.connection = connectionProperties;
            SsoSettings sSOProperties = new SsoSettings(connectionProperties);

            // With the one-argument constructor, loginUrl comes from SsoSettings.GetLoginUrl,
            // which tries OktaAppEmbedLink, AppEmbedLink and IdpUrl before the SSOLoginUrl
            // connection property.
            this.loginUrl = loginUrl;
            if (StringUtil.aYV(this.loginUrl))
            {
                throw new EvaluationException("OKTA", "The SSO Login URL must be specified when using OKTA.");
            }

            try
            {
                // The value of UrlParts.G on the login URL becomes the host of every /api/v1
                // request, and a parse failure is rethrown as CryptoException carrying the text
                // from StringUtil.aMI.
                this.oktaDomain = new UrlParts(this.loginUrl).G();
            }
            catch (System.Exception e)
            {
                throw new CryptoException(StringUtil.aMI(e));
            }

            // GetFirstValue searches only SSOProperties, so the API token must be given there;
            // without one, no SSWS authorization is sent.
            this.apiToken = sSOProperties.GetFirstValue(new[] { "OktaApiToken", "APIToken" });

            this.userName = sSOProperties.GetUserName();
            this.password = sSOProperties.GetPassword();

            if (StringUtil.aYV(this.userName))
            {
                throw SsoErrorResources.CreateException("OKTA", "User is required when using OKTA authentication scheme!");
            }

            if (StringUtil.aYV(this.password))
            {
                throw SsoErrorResources.CreateException("OKTA", "Password is required when using OKTA authentication scheme!");
            }

            // MFAType defaults to OktaVerify, and FindFactor maps it to a factor type and
            // provider.
            this.mfaType = sSOProperties.GetValueOrDefault("MFAType", "OktaVerify");
            this.mfaPassCode = sSOProperties.GetMfaPassCode();
            this.rememberDevice = sSOProperties.ShouldRememberDevice();
        }

        public string GetAssertion(ConnectionHandle3 handle)
        {
            // A non-blank cached assertion short-circuits the whole sign-in, so a session that has
            // already passed MFA is not challenged again.
            if (!StringUtil.aYV((string)GetCachedValue(connection.@is(), "OKTA_SAML_RESPONSE"))) {
                return (string)GetCachedValue(connection.@is(), "OKTA_SAML_RESPONSE");
            }

            RequestSettings settings = this.CreateRequestSettings();

            OktaAuthState authState = this.Authenticate(settings);

            bool mfaUsed = false;
            string sessionToken;
            // Authenticate builds the state with either a session token or a state token, and a
            // null SessionToken selects the MFA path.
            if (authState.SessionToken == null)
            {
                // MFA verification
                sessionToken = this.VerifyFactor(settings, authState);
                mfaUsed = true;
            }
            else
            {
                // success verification by username and password

                // set session token
                sessionToken = authState.SessionToken;
            }

            string samlResponse = StringUtil.ajI(this.GetSamlResponse(settings, sessionToken, this.loginUrl));
            // Only MFA results are cached, so a password-only sign-in repeats the full API
            // exchange on every call.
            if (mfaUsed)
            {
                SetCachedValue(connection.@is(), "OKTA_SAML_RESPONSE", samlResponse);
            }

            return samlResponse;
        }

        private static object GetCachedValue(SessionCache cache, string key)
        {
            // A null entry yields null, and anything stored under the key that is not a
            // SessionCacheItem makes the cast throw.
            OktaAuthenticator.SessionCacheItem tmpEntry = (OktaAuthenticator.SessionCacheItem)(object)cache.ajp(key);
            if (tmpEntry != null)
            {
                return tmpEntry.Value;
            }
            else
            {
                return null;
            }
        }

        private static void SetCachedValue(SessionCache cache, string key, object value)
        {
            // An existing entry is updated in place and stored again under the same key; otherwise
            // a new SessionCacheItem is created.
            OktaAuthenticator.SessionCacheItem tmpEntry = (OktaAuthenticator.SessionCacheItem)(object)cache.ajp(key);
            if (tmpEntry == null)
            {
                tmpEntry = new OktaAuthenticator.SessionCacheItem();
            }
            tmpEntry.Value = value;
            cache.oS(key, tmpEntry);
        }

        private OktaAuthState Authenticate(RequestSettings settings)
        {
            // The body comes from BuildAuthRequest, and the reply is parsed as JSON before the
            // code branches on which token it carries.
            string apiUrl = "https://" + this.oktaDomain + "/api/v1/authn";
            string Params = this.BuildAuthRequest();
            string sRes = this.SendApiRequest(apiUrl, Params, "POST", settings);

            // parse sRes
            JsonParser parser = new JsonParser();
            parser.F(true);
            parser.L(sRes);
            parser.t();

            // if login succeeds without MFA challenge, sessionToken is returned
            // else, stateToken is returned
            try
            {
                // Any exception in this block, not only a missing sessionToken, sends control to
                // the state-token path below; expiresAt is set only when the reply has a non-blank
                // value.
                parser.O("/json/sessionToken");
                string sessionToken = StringUtil.pe(parser.y(), true);

                parser.O("/json/expiresAt");
                if (!StringUtil.aYV(StringUtil.pe(parser.y(), true)))
                {
                    expiresAt = DateTimeValue.K(StringUtil.pe(parser.y(), true));
                }
                return new OktaAuthState(null, sessionToken);
            }
            catch (System.Exception ) { }

            // On the MFA path, BuildVerifyRequest needs the state token later, and the factors and
            // policies come from the same parsed reply; ReadFactors throws when none are enrolled.
            parser.O("/json/stateToken");
            OktaAuthState authState = new OktaAuthState(StringUtil.pe(parser.y(), true), null);

            this.ReadFactors(authState, parser);
            this.ReadPolicies(authState, parser);

            return authState;
        }

        /// <summary>
        /// Holds the outcome of /api/v1/authn: either SessionToken alone, or StateToken with the
        /// enrolled Factors and the Policies name and value pairs that AddRememberDevice consults.
        /// </summary>
        internal sealed class OktaAuthState
        {
            public readonly string SessionToken;
            public readonly string StateToken;
            public ItemList3<OktaFactor> Factors;
            public IndexMap<string, string> Policies;
            public OktaAuthState(string state, string session)
            {
                this.StateToken = state;
                this.SessionToken = session;
                this.Factors = new ItemList3<OktaFactor>();
                this.Policies = new IndexMap<string, string>();
            }
        }

        /// <summary>
        /// Describes one enrolled factor; VerifyUrl is mutable because AddRememberDevice may append
        /// a query parameter to it.
        /// </summary>
        internal sealed class OktaFactor
        {
            public readonly string Provider;
            public readonly string FactorType;
            public string VerifyUrl;
            public OktaFactor(string provider, string factorType, string verifyUrl)
            {
                this.Provider = provider;
                this.FactorType = factorType;
                this.VerifyUrl = verifyUrl;
            }
        }

        private string SendApiRequest(string apiUrl, string Params, string method, RequestSettings settings)
        {
            // The shared settings are reconfigured on every call: cG receives None, and the SSWS
            // value is added only when an API token exists; the JSON content type is set only when
            // a body is present, and the GET in GetSamlResponse passes null Params.
            settings.sV(apiUrl);
            settings.cG("None");

            if (!StringUtil.aYV(apiToken))
            {
                settings.cs("SSWS " + apiToken);
            }

            HttpRequest httpMessage = new HttpRequest(settings, true);

            if (!StringUtil.aYV(Params))
            {
                httpMessage.SetSourceUrl(Params);
                settings.ci("application/json");
            }

            try
            {
                // Send takes the method as text, so POST and GET both use this path.
                string response = new SignOnHttpClient().Send(httpMessage, method);
                return response;
            }
            finally
            {
                // release MessageObj
                try
                {
                    // A failure inside Reset is swallowed, so it cannot replace the result or the
                    // exception from Send.
                    httpMessage.Reset();
                }
                catch (System.Exception ) { }
            }
        }

        /** 
         * Requests the application link with the session token.
         * The response is an HTML page with an encoded SAML response;
         * extracts the encoded SAML response from the HTML doc.
         */
        private string GetSamlResponse(RequestSettings settings, string sessionToken, string appEmbedLink)
        {
            // Example: a login URL L and a session token T produce L?sessionToken=T, and the
            // SAMLResponse is then extracted from the HTML that this GET returns.
            string getCookieUrl = StringUtil.Hx("{0}?sessionToken={1}", new[] { appEmbedLink, sessionToken });
            string response = this.SendApiRequest(getCookieUrl, null, "GET", settings);
            return SamlExtractor.ExtractSamlResponse(response);
        }

        private string VerifyFactor(RequestSettings settings, OktaAuthState authState)
        {
            string sTC = null;
            // The configured MFAType must match an enrolled factor by both factor type and
            // provider, or the sign-in stops here.
            OktaFactor factor = this.FindFactor(authState);
            if (factor == null)
            {
                throw new EvaluationException("[OKTA MFA Login]", "Unable to find the specified MFAType:" + this.mfaType);
            }

            string sRes = "";
            // Remember-device is applied before the first verify call, and the retry below reuses
            // the same modified VerifyUrl.
            this.AddRememberDevice(factor, authState);

            // step verify
            try
            {
                sRes = this.SendApiRequest(factor.VerifyUrl, this.BuildVerifyRequest(authState, this.mfaPassCode), "POST", settings);
            }
            catch (EvaluationException e)
            {
                // A failure whose A() text contains E0000068 is retried once with an empty
                // passCode, and any other EvaluationException propagates unchanged.
                if (e.A().Contains("E0000068"))
                {
                    sRes = this.SendApiRequest(factor.VerifyUrl, this.BuildVerifyRequest(authState, ""), "POST", settings);
                }
                else
                {
                    throw;
                }
            }

            // parse the session token.
            JsonParser parser = new JsonParser();
            try
            {
                parser.F(true);
                parser.L(sRes);
                parser.t();

                // The session token is read only when a status field is present. An MFA_CHALLENGE
                // status stops with a message asking for MFAPassCode, and a blank token ends in
                // the generic failure below.
                if (parser.C("/json/status"))
                {
                    if (StringUtil.SD(StringUtil.pe(parser.y(), true), "MFA_CHALLENGE"))
                    {
                        throw SsoErrorResources.CreateException("[OKTA MFA Login]", "MFA challenge initiated. " +
                                "We could not retrieve an access token, but " +
                                "we have executed a request for your MFA code. " +
                                "Please check your MFA device, extract the pass code " +
                                "and re-initiate the connection with pass code provided via MFAPassCode connection property.");
                    }

                    if (parser.C("/json/sessionToken"))
                    {
                        sTC = (StringUtil.pe(parser.y(), true));
                    }
                }

                if (StringUtil.aYV(sTC))
                {
                    throw new EvaluationException("[OKTA MFA Login]", "Unable to initiate MFA challenge.");
                }
            }
            finally
            {
                // release DomParser
                parser.Dispose();
            }

            return sTC;
        }

        /// <summary>
        /// The body carries the state token from Authenticate and passCode, which is empty for the
        /// retry in VerifyFactor.
        /// </summary>
        private string BuildVerifyRequest(OktaAuthState authState, string passCode)
        {
            JsonPathObjectBuilder builder = new JsonPathObjectBuilder();
            builder.L(false);
            builder.L("/json/stateToken", authState.StateToken, JsonValueKinds<ScopeNode>.igb);
            builder.L("/json/passCode", passCode, JsonValueKinds<ScopeNode>.igb);
            return builder.ToString();
        }

        private void AddRememberDevice(OktaFactor factor, OktaAuthState authState)
        {
            // Both the MFARememberDevice setting and the allowRememberDevice policy from the authn
            // reply must permit it.
            bool rememberdevice = StringUtil.St(authState.Policies.i("allowRememberDevice"), false);

            if (rememberDevice & rememberdevice)
            {
                // rememberDevice=true is joined with & or ?, chosen by StringUtil.PE's check of
                // the URL against ?.
                factor.VerifyUrl = factor.VerifyUrl + (StringUtil.PE(factor.VerifyUrl, "?", true) ? "&" : "?") + "rememberDevice=true";
            }
        }

        private OktaFactor FindFactor(OktaAuthState authState)
        {

            string sFactorType = "";
            string sProvider = "";

            // The mapping works as follows. OktaVerify gives token:software:totp from OKTA, and
            // GoogleAuthenticator gives the same type from GOOGLE. Email gives email and SMS gives
            // sms, both from OKTA. Any other value leaves both criteria as empty strings.
            if (StringUtil.SD(this.mfaType, "OktaVerify"))
            {
                sFactorType = "token:software:totp";
                sProvider = "OKTA";
            }
            else if (StringUtil.SD(this.mfaType, "GoogleAuthenticator"))
            {
                sFactorType = "token:software:totp";
                sProvider = "GOOGLE";
            }
            else if (StringUtil.SD(this.mfaType, "Email"))
            {
                sFactorType = "email";
                sProvider = "OKTA";
            }
            else if (StringUtil.SD(this.mfaType, "SMS"))
            {
                sFactorType = "sms";
                sProvider = "OKTA";
            }

            // The first enrolled factor that matches both criteria wins, and factors keep the
            // order in which they appeared in the authn reply.
            for (int index = 0; index < authState.Factors.Sl(); index++)
            {
                OktaFactor factor = authState.Factors.Mr(index);
                if (StringUtil.SD(sFactorType, factor.FactorType) && StringUtil.SD(factor.Provider, sProvider))
                {
                    return factor;
                }
            }

            return null;
        }

        private string BuildAuthRequest()
        {
            JsonPathObjectBuilder builder = new JsonPathObjectBuilder();
            builder.L(false);
            // The two option flags use a different JsonValueKinds member from the string fields,
            // and deviceToken is added only when remember-device is enabled.
            builder.L("/json/username", this.userName, JsonValueKinds<ScopeNode>.igb);
            builder.L("/json/password", this.password, JsonValueKinds<ScopeNode>.igb);
            builder.L("/json/options/multiOptionalFactorEnroll", "true", JsonValueKinds<ScopeNode>.o);
            builder.L("/json/options/warnBeforePasswordExpired", "true", JsonValueKinds<ScopeNode>.o);

            if (rememberDevice)
            {
                builder.L("/json/context/deviceToken", GetDeviceToken(), JsonValueKinds<ScopeNode>.igb);
            }

            return builder.ToString();
        }
        private string GetDeviceToken()
        {
            string deviceToken = "00000000";
            // When HTTPTestFile is set, the fixed token is returned unhashed; otherwise the
            // machine name, or the fixed token if reading the name throws, goes through
            // LicenseUtil.HashKey.
            if (!StringUtil.aYV(connection.GetConnectionProperty("HTTPTestFile")))
            {
                return deviceToken;
            }

            try
            {
                deviceToken = LicenseUtil.GetMachineName();
            }
            catch (System.Exception ) { }
            return LicenseUtil.HashKey(deviceToken);
        }

        private void ReadFactors(OktaAuthState authState, JsonParser parser)
        {
            parser.O("/json/_embedded/factors");
            // The factors array is addressed with 1-based indices, so for a count of 3 the loop
            // reads [1], [2] and [3]; a count of zero throws because verification needs a factor.
            int factorCount = parser.v();
            if (factorCount == 0)
            {
                throw new EvaluationException("[OKTA MFA Login]", "No factor is enrolled in OKTA.");
            }

            for (int index = 1; index < factorCount + 1; index++)
            {
                parser.O("/json/_embedded/factors/[" + index + "]/provider");
                string provider = StringUtil.pe(parser.y(), true);
                parser.O("/json/_embedded/factors/[" + index + "]/factorType");
                string factorType = StringUtil.pe(parser.y(), true);
                parser.O("/json/_embedded/factors/[" + index + "]/_links/verify/href");
                string verifyUrl = StringUtil.pe(parser.y(), true);
                authState.Factors.Add(new OktaFactor(provider, factorType, verifyUrl));
            }
        }

        private void ReadPolicies(OktaAuthState authState, JsonParser parser)
        {
            // Policies are optional; when present, each child's name from W() and its value are
            // stored, with the same 1-based indexing as ReadFactors.
            if (parser.P("/json/_embedded/policy"))
            {
                parser.O("/json/_embedded/policy");
                int policyCount = parser.v();
                for (int index = 1; index < policyCount + 1; index++)
                {
                    parser.O("/json/_embedded/policy/[" + index + "]/");
                    string sName = parser.W();
                    string policy = StringUtil.pe(parser.y(), true);
                    authState.Policies.v(sName, policy);
                }
            }
        }

        private RequestSettings CreateRequestSettings()
        {
            RequestSettings httpMessage = AuthModeChecker.KE(connection);

            // The error map handed to Vt names /json/errorSummary and /json/errorCode.
            IndexMap<string, string[]> error = new IndexMap<string, string[]>();
            error.v("errormessagepath", new string[] { "/json/errorSummary" });
            error.v("errorcodepath", new string[] { "/json/errorCode" });
            httpMessage.Vt(error);

            // The same five names go into both the CU() and Cm() collections through
            // StringUtil.HK.
            string[] cookies = new string[5] { "sessionToken", "JSESSIONID" , "stateToken", "X-UserToken", "deviceToken" };
            StringUtil.HK<string>(httpMessage.CU(), cookies);
            StringUtil.HK<string>(httpMessage.Cm(), cookies);
            httpMessage.VG(true);
            httpMessage.Vs(true);

            return httpMessage;
        }

        /// <summary>
        /// Wraps a cached value so it can be stored in the SessionCache; Reset drops the value.
        /// </summary>
        private sealed class SessionCacheItem : FunctionState
        {
            public object Value;
            public void Reset()
            {
                Value = null;
            }
        }
    }
}
