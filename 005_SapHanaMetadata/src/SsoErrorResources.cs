/*
 * Supplies SSO messages and exceptions through MessageFormatter, using the single shared instance
 * that the static constructor creates.
 */
using System;
using SapHana.Metadata;

namespace SapHana.Metadata
{
    class SsoErrorResources : ErrorFactoryBase
    {
        public static SsoErrorResources Instance;

        private IndexMap<string, string> messages;

        static SsoErrorResources()
        {
            Instance = new SsoErrorResources();
        }

        protected internal SsoErrorResources()
        {
            this.messages = new IndexMap<string, string>();
        }

        public string Localize(string locale, string message)
        {
            string result = message;
            // Only the locale equal to MessageFormatter.K is looked up, and a blank lookup keeps
            // the original message; the table starts empty, so messages come back unchanged until
            // entries are added.
            if (locale.Equals(MessageFormatter.K))
            {
                string localized = this.messages.i(message);
                if (!StringUtil.aYV(localized))
                {
                    result = localized;
                }
            }
            return result;
        }

        public static string FormatMessage(string message, params object[] args)
        {
            return MessageFormatter.n(Instance, message, args);
        }

        public static EvaluationException CreateException(string code, string message, params object[] args)
        {
            return MessageFormatter.R(Instance, code, message, args);
        }
    }
}
