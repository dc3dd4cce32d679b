/*
 * Reads SSO settings from the SSOProperties connection string with case-insensitive keys and
 * resolves named values from them. A lookup that passes isKey true falls back to a connection
 * property of the same name. Multi-key getters try names in order, take the first non-blank
 * result, and otherwise return a default drawn from a plain connection property.
 */
using System;

namespace SapHana.Metadata
{
    class SsoSettings
    {
        private readonly EvdeFen.Sql.IDataConnection connection;
        private readonly SortedMap<string, string> properties = new SortedMap<string, string>(StringComparer.CurrentCultureIgnoreCase);

        public SsoSettings(EvdeFen.Sql.IDataConnection dataConnection)
        {
            try
            {
                this.connection = dataConnection;
                string ssoProperties = dataConnection.GetConnectionProperty("SSOProperties");
                if (!StringUtil.aYV(ssoProperties))
                {
                    ConnectionStringParser reader = new ConnectionStringParser(ssoProperties);
                    ConnectionStringPair item;
                    while ((item = reader.O()) != null)
                    {
                        // Pairs without a key are skipped, and a repeated key keeps its first
                        // value. A null value becomes empty, and the value then passes through
                        // StringUtil.PW with the pattern \s+ and an empty replacement.
                        if (item.H != null && !this.properties.ContainsKey(item.H))
                        {
                            string value = item.a == null ? "" : item.a;
                            value = StringUtil.PW(value, "\\s+", "");
                            this.properties.ao(item.H, value);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any parse failure is rethrown as EvaluationException, with the original as its
                // inner exception.
                throw new EvaluationException("", StringUtil.aMI(e), e);
            }
        }

        public string GetFirstValue(string[] key)
        {
            return GetFirstValueOrDefault(key, null, false);
        }

        public string GetFirstValueOrDefault(string[] key, string defaultValue, bool isKey)
        {
            foreach (string name in key)
            {
                string s = GetValueFromConnection(name, isKey);
                if (!StringUtil.aYV(s))
                {
                    return s;
                }
            }
            return defaultValue;
        }

        public string GetValue(string key)
        {
            return LookupValue(key, null, false);
        }

        public string GetValueFromConnection(string key, bool isKey)
        {
            return LookupValue(key, null, isKey);
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return LookupValue(key, defaultValue, false);
        }

        public string LookupValue(string key, string defaultValue, bool isKey)
        {
            // The lookup order is a non-blank SSOProperties value first, then, only when isKey is
            // true, a non-blank connection property of the same name, and otherwise defaultValue.
            if (this.properties.ContainsKey(key) && !StringUtil.aYV(this.properties.MU(key)))
            {
                return this.properties.MU(key);
            }


            if (isKey && !StringUtil.aYV(connection.GetConnectionProperty(key)))
            {
                return connection.GetConnectionProperty(key);
            }

            return defaultValue;
        }

        public string GetMfaPassCode()
        {
            return LookupValue("MFAPassCode", "", true);
        }

        public bool ShouldRememberDevice()
        {
            return StringUtil.St(GetValueFromConnection("MFARememberDevice", true), true);
        }

        public string GetUserName()
        {
            string[] ssoUser = new string[] {"IdpSystemUserName", "SSOUser", "IdpUser"};
            // Example: with no user keys in SSOProperties and both IdpSystemUserName and user set
            // as connection properties, IdpSystemUserName wins because it is tried first and isKey
            // is true. The user property is used only when all three names are blank in both
            // places.
            return GetFirstValueOrDefault(ssoUser, connection.GetConnectionProperty("user"), true);
        }

        public string GetPassword()
        {
            string[] ssoPassword = new string[]  {"IdpSystemPassword", "SSOPassword", "IdPPassword"};
            return GetFirstValueOrDefault(ssoPassword, connection.GetConnectionProperty("password"), true);
        }

        public string GetLoginUrl(LoginUrlKind mode) 
        {
            string[] loginUrl;
            // App mode tries the Okta and generic embed links before IdpUrl, and every mode falls
            // back to the SSOLoginUrl connection property.
            if (mode == LoginUrlKind.App)
            {
                loginUrl = new string[] {"OktaAppEmbedLink", "AppEmbedLink", "IdpUrl"};
            } else {
                loginUrl = new string[] {"IdpUrl"};
            }

            return GetFirstValueOrDefault(loginUrl, connection.GetConnectionProperty("SSOLoginUrl"), true);
        }
    }
}
