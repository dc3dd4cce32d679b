using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// The cache settings of a connection: the flags of its "CacheOptions" property (comma- or
	/// semicolon-separated words, ignoring case), the cache provider (y) and the cache connection
	/// string (G). V is the PreserveCase flag: generated column aliases keep the column's case; jub
	/// the ColumnNamesOnly flag: aliases leave out the table name.
	/// </summary>
	internal class CacheOptions
	{
		public bool V;
		public bool jub;
		private readonly string provider;
		private readonly string connection;

		private CacheOptions(string provider, string connection)
		{
			this.provider = provider;
			this.connection = connection;
		}

		public static CacheOptions O(string options, string provider, string connection)
		{
			CacheOptions result = new CacheOptions(provider, connection);
			foreach (string flag in (options ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (StringUtil.SD(flag.Trim(), "PreserveCase"))
				{
					result.V = true;
				}
				else if (StringUtil.SD(flag.Trim(), "ColumnNamesOnly"))
				{
					result.jub = true;
				}
			}
			return result;
		}

		public string y()
		{
			return provider;
		}

		public string G()
		{
			return connection;
		}
	}
}
