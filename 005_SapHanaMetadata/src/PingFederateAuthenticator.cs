/*
 * Requests a SAML token from a PingFederate STS by posting a WS-Trust Issue request in a SOAP
 * envelope that carries the user's credentials as a WS-Security UsernameToken. GetAssertion fills
 * the envelope template and configures the settings with optional Basic authentication and an
 * optional client certificate. It then posts through PostSoapRequest and reads the
 * BinarySecurityToken text from the reply. On failure it tries to turn a SOAP Fault in the reply
 * into a code and message before throwing EvaluationException.
 */
using System;
using System.Security;

namespace SapHana.Metadata
{
    class PingFederateAuthenticator : IAuthenticator
    {
        private readonly string appliesTo;

        private readonly string stsUrl;

        private readonly string clientCert;

        private readonly string userName;

        private readonly DataConnection connection;

        private readonly string clientCertPassword;

        private readonly string password;

        private readonly string clientCertSubject;

        private readonly string clientCertType;

        private readonly string authScheme;

        public string GetAssertion(ConnectionHandle3 handle)
        {
            // tokenType fills {7}, the wst:TokenType element.
            string tokenType = "urn:oasis:names:tc:SAML:2.0:profiles:SSO:browser";
            string[] timestamps = GetTimestamps();
            // When HTTPTestFile is set, fixed timestamps and a fixed message ID replace the
            // current time and StringUtil.C(), so the request text is identical on every run.
            bool noTestFile = StringUtil.aYV(connection.GetConnectionProperty("HTTPTestFile"));


            // The placeholders are {0} Created, {1} Expires, {2} user name, {3} password, {4}
            // AppliesTo address, {5} MessageID suffix, {6} wsa:To and {7} TokenType. string.Format
            // fills them, so any literal brace added to the template must be doubled. The
            // OnBehalfOf reference points at the UsernameToken's wsu:Id, so the two values must
            // stay in step.
            string requestStringTemplate = ""
                    + "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                    + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">\n"
                    + "  <soap:Header>\n"
                    + "    <wsa:Action xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" wsu:Id=\"iF2x9uA9W1rO8zVxnV_6X4bWGckk\">http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue</wsa:Action>\n"
                    + "    <wsa:MessageID>urn:uuid:{5}</wsa:MessageID>\n"
                    + "    <wsa:To soap:mustUnderstand=\"1\">{6}</wsa:To>\n"
                    + "    <wsse:Security xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" soap:mustUnderstand=\"1\">\n"
                    + "      <wsu:Timestamp xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" wsu:Id=\"iHHqo9RfGQqZXBhuXUxTZGZoEvlc\">\n"
                    + "        <wsu:Created>{0}Z</wsu:Created>\n"
                    + "        <wsu:Expires>{1}Z</wsu:Expires>\n"
                    + "      </wsu:Timestamp>\n"
                    + "      <wsse:UsernameToken xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" wsu:Id=\"iA7TPCWEdE5l38Q0z1SNSU8z_zSg\">\n"
                    + "        <wsse:Username>{2}</wsse:Username>\n"
                    + "        <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">{3}</wsse:Password>\n"
                    + "      </wsse:UsernameToken>\n"
                    + "    </wsse:Security>\n"
                    + "  </soap:Header>\n"
                    + "  <soap:Body xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" wsu:Id=\"i8ZlrxQI7mKby70RpUUoo6JDA8rk\">\n"
                    + "    <wst:RequestSecurityToken xmlns:wst=\"http://docs.oasis-open.org/ws-sx/ws-trust/200512/\">\n"
                    + "      <wst:TokenType>{7}</wst:TokenType>\n"
                    + "      <wst:RequestType>http://docs.oasis-open.org/ws-sx/ws-trust/200512/Issue</wst:RequestType>\n"
                    + "      <wsp:AppliesTo xmlns:wsp=\"http://schemas.xmlsoap.org/ws/2004/09/policy\">\n"
                    + "        <wsa:EndpointReference xmlns:wsa=\"http://www.w3.org/2005/08/addressing\">\n"
                    + "          <wsa:Address>{4}</wsa:Address>\n"
                    + "        </wsa:EndpointReference>\n"
                    + "      </wsp:AppliesTo>\n"
                    + "      <wst:OnBehalfOf>\n"
                    + "        <wsse:SecurityTokenReference xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">\n"
                    + "          <wsse:Reference URI=\"#iA7TPCWEdE5l38Q0z1SNSU8z_zSg\" ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#UsernameToken\" />\n"
                    + "        </wsse:SecurityTokenReference>\n"
                    + "      </wst:OnBehalfOf>\n"
                    + "    </wst:RequestSecurityToken>\n"
                    + "  </soap:Body>\n"
                    + "</soap:Envelope>";
            string xmlString;
            if (noTestFile)
            {
                // The user name and password are XML-escaped before they are inserted.
                xmlString = string.Format(requestStringTemplate, timestamps[0], timestamps[1], SecurityElement.Escape(this.userName), SecurityElement.Escape(this.password), this.appliesTo, StringUtil.C(), this.appliesTo, tokenType);
            }
            else
            {
                xmlString = string.Format(requestStringTemplate, "1970-01-01T00:00:00.000", "1970-01-01T00:05:00.000", SecurityElement.Escape(this.userName), SecurityElement.Escape(this.password), this.appliesTo, "00000000-0000-0000-0000-000000000000", this.appliesTo, tokenType);
            }


            RequestSettings httpMessageObj = AuthModeChecker.KE(connection);
            httpMessageObj.sV(this.stsUrl);
            httpMessageObj.ci("application/soap+xml");
            httpMessageObj.VG(true);
            // With authScheme Basic, the same user name and password also go into a Basic value;
            // any other scheme passes None to cG and null to cs, leaving the UsernameToken to
            // carry them.
            if (StringUtil.SD(authScheme, "Basic"))
            {
                httpMessageObj.cG("Basic");
                httpMessageObj.cs("Basic " + StringUtil.ajg(this.userName + ":" + this.password));
            }
            else
            {
                httpMessageObj.cG("None");
                httpMessageObj.cs(null);
            }

            // Certificate settings apply only when clientCert is non-blank, and a blank subject
            // becomes *.
            if (!StringUtil.aYV(this.clientCert))
            {
                httpMessageObj.jX(this.clientCert);
                httpMessageObj.ju(this.clientCertType);
                httpMessageObj.jO(StringUtil.aYV(clientCertSubject) ? "*" : clientCertSubject);
                httpMessageObj.jB(this.clientCertPassword);
            }

            // response starts as null, so the catch can tell a failed post from a failure while
            // reading a received reply.
            string response = null;
            string assertion = "";
            try
            {
                response = this.PostSoapRequest(xmlString, httpMessageObj);

                XmlDomParser doc = new XmlDomParser();
                doc.SJ(response);

                // A reply without this path leaves assertion empty, and the check after the catch
                // turns that into the Assertion is null error.
                if (doc.SW("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/BinarySecurityToken"))
                {
                    doc.Sq("/Envelope/Body/RequestSecurityTokenResponseCollection/RequestSecurityTokenResponse/RequestedSecurityToken/BinarySecurityToken");
                    assertion = doc.hQ();
                }
            }
            catch (Exception e)
            {
                // With no reply, the exception text is reported; otherwise a SOAP Fault's code and
                // reason are reported, and a reply without a Fault gives an empty message.
                string errorMessage = "";
                if (StringUtil.aYV(response))
                {
                    errorMessage = StringUtil.aMI(e);
                }
                else
                {
                    XmlDomParser doc2 = new XmlDomParser();
                    doc2.SJ(response);

                    if (doc2.SW("/Envelope/Body/Fault/Code/Value"))
                    {
                        doc2.Sq("/Envelope/Body/Fault/Code/Value");
                        errorMessage = "Code: " + doc2.hQ();

                        doc2.Sq("/Envelope/Body/Fault/Reason/Text");
                        errorMessage = errorMessage + ", Message:" + doc2.hQ();
                    }
                }
                throw new EvaluationException("PingFederate", "Failed to get SAMLResponse Assertion: '" + errorMessage + "'");
            }

            if (StringUtil.aYV(assertion))
            {
                throw new EvaluationException("PingFederate", "Failed to get SAMLResponse Assertion: 'Assertion is null.'");
            }
            return assertion;
        }

        /// <summary>
        /// Created is the current time, and Expires adds 3000000000 to its G() value before Zk().
        /// Both use a pattern ending in .fff with no zone designator, because the template appends
        /// the Z.
        /// </summary>
        protected internal static string[] GetTimestamps()
        {
            string[] returnDatesArray = new string[2];
            DateTimeValue currentDate = DateTimeValue.J();
            DateTimeValue expireByTime = new DateTimeValue(currentDate.G() + 3000000000L, false, false).Zk();
            returnDatesArray[0] = currentDate.aaS("yyyy-MM-dd'T'HH:mm:ss.fff");
            returnDatesArray[1] = expireByTime.aaS("yyyy-MM-dd'T'HH:mm:ss.fff");
            return returnDatesArray;
        }

        /// <summary>
        /// The SOAP text goes to SetSourceUrl before the POST, and Reset runs in finally; if the
        /// POST throws, GetAssertion's response stays null and its catch reports the exception
        /// text.
        /// </summary>
        protected internal string PostSoapRequest(string sRequestString, RequestSettings settings)
        {
            HttpRequest httpMessage = new HttpRequest(settings, false);

            string response = null;
            try
            {
                httpMessage.SetSourceUrl(sRequestString);
                response = new SignOnHttpClient().Post(httpMessage);
            }
            finally
            {
                // release MessageObj
                httpMessage.Reset();
            }

            return response;
        }
    }
}
