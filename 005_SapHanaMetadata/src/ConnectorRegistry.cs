/*
 * Resolves a connector name to a Connector built over a shared property-catalog instance.
 * CreateConnector finds the name's position in ConnectorNames and takes the key at the same
 * position in catalogKeys. GetPropertyCatalog then maps that key to a catalog. An unknown name or
 * key yields null rather than an exception.
 */
using System;
using System.Data.Common;

namespace SapHana.Metadata {
	internal class ConnectorRegistry {
		public static Connector CreateConnector(string name)
		{
			// -1 marks "no match". The comparison ignores case under the current culture, so "ADO"
			// finds index 0 and "Sync" finds index 3.
			int num = -1;
			for (int i = 0; i < ConnectorRegistry.ConnectorNames.Length; i++)
			{
				if (ConnectorRegistry.ConnectorNames[i].Equals(name, StringComparison.CurrentCultureIgnoreCase))
				{
					num = i;
					break;
				}
			}
			if (num == -1)
			{
				return null;
			}
			// The two arrays are read by a shared index, so they must keep the same length and
			// order. For example, "cloudhub" at index 1 resolves through key "datahubh" to
			// ConnectionPropertyCatalog3.
			ConnectionPropertiesBase properties = ConnectorRegistry.GetPropertyCatalog(ConnectorRegistry.catalogKeys[num]);
			if (properties == null)
			{
				return null;
			}
			return new Connector(properties);
		}

		private static ConnectionPropertiesBase GetPropertyCatalog(string key)
		{
			if ("ado".Equals(key, StringComparison.CurrentCultureIgnoreCase))
			{
				return ConnectionPropertyCatalog.Instance;
			}
			if ("datahubh".Equals(key, StringComparison.CurrentCultureIgnoreCase))
			{
				return ConnectionPropertyCatalog3.Instance;
			}
			if ("odatah".Equals(key, StringComparison.CurrentCultureIgnoreCase))
			{
				return ConnectionProperties.Instance;
			}
			if ("synch".Equals(key, StringComparison.CurrentCultureIgnoreCase))
			{
				return SapHanaConnectionProperties.Instance;
			}
			if ("connector".Equals(key, StringComparison.CurrentCultureIgnoreCase))
			{
				return HanaPropertyCatalog.Instance;
			}
			if ("xls".Equals(key, StringComparison.CurrentCultureIgnoreCase))
			{
				return PropertyMetadataProvider.Instance;
			}
			if ("rssis".Equals(key, StringComparison.CurrentCultureIgnoreCase))
			{
				return PropertyCatalog.Instance;
			}
			if ("bt".Equals(key, StringComparison.CurrentCultureIgnoreCase))
			{
				return ConnectionPropertyCatalog2.Instance;
			}
			return null;
		}

		/// <summary>
		/// These are the public names CreateConnector accepts. Entries 1 to 4 differ from the
		/// catalog keys they map to.
		/// </summary>
		public static readonly string[] ConnectorNames = new string[] { "ado", "cloudhub", "apiserver", "sync", "arcesb", "xls", "rssis", "bt" };

		private static readonly string[] catalogKeys = new string[] { "ado", "datahubh", "odatah", "synch", "connector", "xls", "rssis", "bt" };
	}
}
