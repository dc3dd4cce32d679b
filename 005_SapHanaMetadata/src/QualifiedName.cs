/*
 * Holds an element or attribute name split into prefix, local name and namespace URI, together
 * with the raw name as written, and matches names against it.
 */
using System;

namespace SapHana.Metadata
{
    internal sealed class QualifiedName
    {
        public String LocalName, Prefix, NamespaceUri, RawName;

        public QualifiedName()
        {
            LocalName = "";
            Prefix = "";
            NamespaceUri = "";
            RawName = "";
        }

        public QualifiedName(String rawName)
        {
            LocalName = rawName;
            Prefix = "";
            NamespaceUri = "";
            RawName = rawName;
        }

        public QualifiedName(String prefix, String localName, String namespaceUri, String rawName)
        {
            LocalName = localName;
            Prefix = prefix;
            NamespaceUri = namespaceUri;
            RawName = rawName;
        }

        /// <summary>
        /// Joins URI and local name with '/' unless the URI is empty or already ends in '/':
        /// "urn:a" and "x" give "urn:a/x", and an empty URI gives "x".
        /// </summary>
        public String GetPath()
        {
            String path = LocalName;
            if (NamespaceUri.Length > 0 && !(NamespaceUri.EndsWith("/")))
            {
                path = "/" + path;
            }
            path = NamespaceUri + path;
            return path;
        }

        public bool MatchesName(String name)
        {
            return StringHelper2.q(RawName, name) || StringHelper2.q(LocalName, name) || StringHelper2.q(name, GetPath());
        }
    }
}
