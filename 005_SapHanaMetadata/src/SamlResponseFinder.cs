/*
 * Scans an HTML reply through XmlDomParser callbacks for an input named SAMLResponse and returns
 * the value of its value attribute. Extract configures the parser, registers this object as the
 * handler and parses the HTML. HandleStartTag records matches into samlResponse, and every other
 * callback ignores its event. samlResponse persists on an instance, and SamlExtractor creates a
 * new instance per call.
 */
using System;

namespace SapHana.Metadata
{
    sealed class SamlResponseFinder : IXmlDomParserHandler
    {
        private string samlResponse = "";

        private readonly XmlDomParser parser = new XmlDomParser();

        public string Extract(string html)
        {
            this.parser.hl();

            this.parser.W(false);
            this.parser.q(false);

            this.parser.i(this);

            this.parser.SJ(html);

            // A blank result throws CryptoException instead of being returned.
            if (StringUtil.aYV(this.samlResponse))
            {
                throw new CryptoException("No SAML found in the HTML server response!");
            }
            else
            {
                return this.samlResponse;
            }
        }

        public void HandleStartTag(string uri, string name, string qName, bool isEmpty)
        {
            // The tag name match uses string.Equals, so it is ordinal and case-sensitive. The
            // attributes are scanned twice, first for the pair name and SAMLResponse, then for
            // value, whose text is taken. Each later matching input overwrites the earlier value.
            if (name.Equals("input"))
            {
                bool flag = false;
                for (int index = 0; index < this.parser.VZ(); index++)
                {
                    if (StringUtil.SD(this.parser.J(index), "name") && StringUtil.SD(this.parser.e(index), "SAMLResponse"))
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    for (int valueIndex = 0; valueIndex < this.parser.VZ(); valueIndex++)
                    {
                        if (StringUtil.SD(this.parser.J(valueIndex), "value"))
                        {
                            this.samlResponse = this.parser.e(valueIndex);
                            return;
                        }
                    }
                }
            }
        }

        public void hd(string text)
        {
        }

        public void hE(string text)
        {
        }

        public void hV(string text)
        {
        }

        public void xh(int code, string text)
        {
        }

        public void xZ(string text, string[] values)
        {
        }

        public void hh(string text)
        {
        }

        public void hZ(string text)
        {
        }

        public void Zb(string text)
        {
        }

        public void Ib(string name, string value)
        {
        }


        public void SE(string uri, string name, string qName, bool isEmpty)
        {
        }

        public void Ia(string name, string value)
        {
        }
    }
}
