using System;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The driver's connection: the properties, options and logger of ConnectionWrapper, with the
	/// data access the driver creates for it, the type mapper, the OAuth state and the session
	/// cache. The short names are the ones callers use: Dq/Dy/jf read driver options, A sets a
	/// property from any value, jk and jo log a message or an error, ll gives the secondary
	/// (cache) access, iu the connection's log id, im the timeout in seconds.
	/// </summary>
	internal class DataConnection : ConnectionWrapper, IDataConnection
	{
		private DataTypeMapper typeMapper;
		private OAuthBase oauth;
		private OAuthStore oauthStore;
		private SessionCache sessionCache;

		/// <summary>createAccess builds the data access from the connection (e.g. HanaDriverConfig.CreateDataAccess); cacheAccess may be null.</summary>
		public DataConnection(string driverName, DbOptionBuilder options, ILogger logger, Func<IDataConnection, IDataAccess> createAccess, IDataAccess cacheAccess)
			: base(driverName, options, logger)
		{
			SetDataAccess(createAccess == null ? null : createAccess(this), cacheAccess);
		}

		public bool Dq(DbOptions option)
		{
			return GetBoolOption(option, false);
		}

		public string Dy(DbOptions option)
		{
			return GetStringOption(option, null);
		}

		public string[] jf(DbOptions option, string[] value)
		{
			return GetStringArrayOption(option, value);
		}

		/// <summary>Sets a property from a value of any kind, in its invariant text form.</summary>
		public void A(string name, object value)
		{
			SetConnectionProperty(name, value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>The module id log lines of this connection carry: its "_userconnection" property.</summary>
		public string iu()
		{
			return GetConnectionProperty("_userconnection");
		}

		public void jk(string message, int level)
		{
			aY(level, LogCategory.K.L(iu()), message, new object[0]);
		}

		public void jo(Exception error, int level)
		{
			aY(level, LogCategory.K.L(iu()), StringUtil.aMI(error), new object[0]);
		}

		/// <summary>The "Timeout" property in seconds, 60 when it is not set.</summary>
		public int im()
		{
			return GetIntProperty("Timeout", 60);
		}

		/// <summary>The secondary (cache) data access, connected first when asked.</summary>
		public IDataAccess ll(bool connect)
		{
			IDataAccess access = GetSecondaryAccess();
			if (connect && access != null)
			{
				access.Connect();
			}
			return access;
		}

		/// <summary>True when a data access is attached.</summary>
		public bool i()
		{
			return GetPrimaryAccess() != null;
		}

		/// <summary>The "QueryPassthrough" property: statements go to the source without local evaluation.</summary>
		public bool ik()
		{
			return GetBoolProperty("QueryPassthrough", false);
		}

		/// <summary>Whether the connection allows a provider operation (see ProviderOperation, all of which write); a "ReadOnly" connection allows none.</summary>
		public bool Do(string operation)
		{
			return operation != null && !GetBoolProperty("ReadOnly", false);
		}

		/// <summary>The tables of the secondary (cache) access that match the names, empty without one.</summary>
		public TableInfo[] y(string catalog, string schema, string table)
		{
			IDataAccess cache = GetSecondaryAccess();
			return cache == null ? new TableInfo[0] : cache.GetTables(catalog, schema, table, null);
		}

		public bool IsOdbc()
		{
			string driver = GetDriverName();
			return driver != null && driver.IndexOf("ODBC", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>UTF8 when the "Charset" property names UTF-8, otherwise Default.</summary>
		public ResultSetMode GetCharset()
		{
			string charset = GetConnectionProperty("Charset");
			return charset != null && charset.Replace("-", "").Equals("UTF8", StringComparison.OrdinalIgnoreCase) ? ResultSetMode.UTF8 : ResultSetMode.Default;
		}

		public DataTypeMapper GetTypeMapper()
		{
			if (typeMapper == null)
			{
				typeMapper = new ColumnSizeMapper(this);
			}
			return typeMapper;
		}

		public DataTypeMapper GetColumnMapping()
		{
			return GetTypeMapper();
		}

		public DataTypeMapper Bf()
		{
			return GetTypeMapper();
		}

		public OAuthBase H()
		{
			if (oauth == null)
			{
				oauth = new OAuthBase();
			}
			return oauth;
		}

		public OAuthStore y()
		{
			if (oauthStore == null)
			{
				oauthStore = new OAuthStore();
			}
			return oauthStore;
		}

		public SessionCache @is()
		{
			if (sessionCache == null)
			{
				sessionCache = new SessionCache();
			}
			return sessionCache;
		}
	}
}
