/*
 * Obtains a SAML assertion from OneLogin with two POSTs over one RequestSettings instance.
 * GetAccessToken exchanges the client ID and secret for an access_token through a
 * client_credentials grant. Login then sends the user name or email, password, app ID and
 * subdomain with that token and returns the data field of the reply. The token request must come
 * first because Login builds its authorization value from the result, and Login overwrites the URL
 * and authorization that GetAccessToken set.
 */
namespace SapHana.Metadata
{
        class OneLoginAuthenticator : IAuthenticator
    {
        private readonly string clientSecret;
        private readonly string clientId;
        private readonly string loginUrl;
        private readonly string tokenUrl;
        private readonly string userName;
        private readonly string subdomain;
        private readonly string password;
        private readonly string appId;
        private readonly DataConnection connection;

        public string GetAssertion(ConnectionHandle3 handle)
        {
            RequestSettings settings = this.CreateRequestSettings();
            return this.Login(settings, this.GetAccessToken(settings));
        }

        private RequestSettings CreateRequestSettings()
        {
            RequestSettings httpMessage = AuthModeChecker.KE(connection);
            // access_token and refresh_token are added to the CU() collection, and the error map
            // lists two candidate paths each for the message and the code of a failed reply.
            httpMessage.CU().v(StringUtil.aMM(new[] { "access_token", "refresh_token" }));
            httpMessage.VG(true);
            httpMessage.Vs(true);

            IndexMap<string, string[]> error1 = new IndexMap<string, string[]>();
            error1.v("errormessagepath", new string[] { "/json/message", "/json/status/message" });
            error1.v("errorcodepath", new string[] { "/json/statusCode", "/json/status/code" });
            httpMessage.Vt(error1);

            return httpMessage;
        }

        private string Login(RequestSettings httpMessageObj, string token)
        {
            // Login reuses the settings left by GetAccessToken and replaces the URL, content types
            // and authorization value; the JSON body is attached after the HttpRequest is built.
            httpMessageObj.sV(loginUrl);

            httpMessageObj.ci("application/json");
            httpMessageObj.B("application/json");
            httpMessageObj.cs("bearer:" + token);

            HttpRequest hmessage = new HttpRequest(httpMessageObj);

            try
            {
                JsonPathObjectBuilder builder = new JsonPathObjectBuilder();
                builder.L(false);
                builder.L("/json/username_or_email", userName, JsonValueKinds<ScopeNode>.igb);
                builder.L("/json/password", password, JsonValueKinds<ScopeNode>.igb);
                builder.L("/json/app_id", appId, JsonValueKinds<ScopeNode>.igb);
                builder.L("/json/subdomain", subdomain, JsonValueKinds<ScopeNode>.igb);
                hmessage.SetSourceUrl(builder.ToString());

                string response = new SignOnHttpClient().Post(hmessage);
                JsonParser parser = new JsonParser();
                parser.F(true);
                parser.L(response);
                parser.t();

                // The assertion is the /json/data value of the login reply, returned as it stands,
                // with no HTML extraction.
                parser.O("/json/data");
                return StringUtil.pe(parser.y(), true);
            }
            finally
            {
                hmessage.Reset();
            }
        }

        private string GetAccessToken(RequestSettings httpMessageObj)
        {
            httpMessageObj.cs("Basic: " + StringUtil.ajg(clientId + ":" + this.clientSecret));
            httpMessageObj.ci("application/json");
            httpMessageObj.B("application/json");
            httpMessageObj.sV(this.tokenUrl);

            HttpRequest hmessage = new HttpRequest(httpMessageObj);

            try
            {
                // The body is a fixed JSON literal, and only the Basic credentials vary between
                // calls.
                hmessage.SetSourceUrl("{\"grant_type\":\"client_credentials\"}");

                string response = new SignOnHttpClient().Post(hmessage);
                JsonParser parser = new JsonParser();
                parser.F(true);
                parser.L(response);
                parser.t();

                parser.O("/json/access_token");
                return StringUtil.pe(parser.y(), true);
            }
            finally
            {
                hmessage.Reset();
            }
        }
    }
}
