// Stand-in for outside engine code (EvdeFen.Sql): one catalog (database) of the metadata.
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	internal class CatalogInfo
	{
		private readonly string catalog;
		private readonly IList<string> additionalInfo;

		public CatalogInfo(string catalog, IList<string> addinfo)
		{
			this.catalog = catalog;
			this.additionalInfo = addinfo;
		}

		/// <summary>One entry per name, in the given order.</summary>
		public static CatalogInfo[] Build(string[] names)
		{
			CatalogInfo[] catalogs = new CatalogInfo[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				catalogs[i] = new CatalogInfo(names[i], null);
			}
			return catalogs;
		}
	}
}
