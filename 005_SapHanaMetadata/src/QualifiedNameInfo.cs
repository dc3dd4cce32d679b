/*
 * Holds one XML name as local name, prefix, namespace URI and prefixed form, and tests a string
 * against those forms.
 */
using System;

namespace SapHana.Metadata {
	internal sealed class QualifiedNameInfo  {
		public string LocalName;
		public string Prefix;
		public string NamespaceUri;
		public string QualifiedName;
		public QualifiedNameInfo() {
			LocalName = "";
			Prefix = "";
			NamespaceUri = "";
			QualifiedName = "";
		}
		public QualifiedNameInfo(string name) {
			LocalName = name;
			Prefix = "";
			NamespaceUri = "";
			QualifiedName = name;
		}
		public QualifiedNameInfo(string prefix, string localName, string uri, string qname) {
			LocalName = localName;
			Prefix = prefix;
			NamespaceUri = uri;
			QualifiedName = qname;  // name with prefix
		}
		public string GetNamespacedName() {
			// Joins the URI and the local name with one '/' unless the URI already ends with one:
			// "urn:a" and "x" give "urn:a/x", and an empty URI gives just "x".
			string result = LocalName;
			if (NamespaceUri.Length > 0 && !NamespaceUri.EndsWith("/")) {
				result = "/" + result;
			}
			result = NamespaceUri + result;
			return result;
		}
		public bool MatchesName(string name) {
			return StringHelper2.q(QualifiedName, name) || StringHelper2.q(LocalName, name) || StringHelper2.q(name, GetNamespacedName());
		}
	}
}
