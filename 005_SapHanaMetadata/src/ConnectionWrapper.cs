using System;
using System.Collections.Generic;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// The common part of a connection: its properties (names compared ignoring case), the
	/// driver's option table, the logger, the functions registered for local evaluation and the
	/// data-access chain (the primary access, and a secondary one such as a cache database). The
	/// short names are the ones callers use: jT/jp/jw/jI/jx read properties and options with a
	/// default, TM is the top of the data-access chain, Tl the query evaluator, Tw the
	/// normalization option, To the primary connection.
	/// </summary>
	internal abstract class ConnectionWrapper
	{
		private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, IFunction> functions = new Dictionary<string, IFunction>(StringComparer.OrdinalIgnoreCase);
		private readonly DbOptionBuilder options;
		private readonly string driverName;
		private readonly ILogger logger;
		private IDataAccess primaryAccess;
		private IDataAccess secondaryAccess;
		private object lastCall;
		private SqlParser lastQuery;
		private IResultSet lastResult;

		protected ConnectionWrapper()
		{
		}

		protected ConnectionWrapper(string driverName, DbOptionBuilder options, ILogger logger)
		{
			this.driverName = driverName;
			this.options = options;
			this.logger = logger;
		}

		/// <summary>Sets the data-access chain: the primary access, and the secondary one (e.g. a cache database) or null.</summary>
		protected void SetDataAccess(IDataAccess primary, IDataAccess secondary)
		{
			this.primaryAccess = primary;
			this.secondaryAccess = secondary;
		}

		public virtual string GetConnectionProperty(string key)
		{
			string value;
			return key != null && properties.TryGetValue(key, out value) ? value : null;
		}

		public virtual void SetConnectionProperty(string key, string value)
		{
			if (value == null)
			{
				properties.Remove(key);
			}
			else
			{
				properties[key] = value;
			}
		}

		public virtual bool IsConnectionPropertySet(string key)
		{
			return !string.IsNullOrEmpty(GetConnectionProperty(key));
		}

		public virtual ItemList3<string> ListConnectionPropertyNames()
		{
			ItemList3<string> names = new ItemList3<string>();
			names.AddRange(properties.Keys);
			return names;
		}

		/// <summary>The values of a comma-separated property, trimmed; empty when it is not set.</summary>
		public virtual ItemList3<string> GetPropertyValues(string query)
		{
			ItemList3<string> values = new ItemList3<string>();
			string value = GetConnectionProperty(query);
			if (value != null)
			{
				foreach (string part in value.Split(','))
				{
					if (part.Trim().Length > 0)
					{
						values.Add(part.Trim());
					}
				}
			}
			return values;
		}

		public virtual bool GetBoolProperty(string key, bool value)
		{
			return StringUtil.St(GetConnectionProperty(key), value);
		}

		public virtual int GetIntProperty(string key, int value)
		{
			int parsed;
			return int.TryParse(GetConnectionProperty(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : value;
		}

		public bool jT(string key, bool value)
		{
			return GetBoolProperty(key, value);
		}

		public int jp(string key, int value)
		{
			return GetIntProperty(key, value);
		}

		public virtual object GetOptionValue(DbOptions dbkey)
		{
			return options == null ? null : options.GetConfig(dbkey);
		}

		public virtual object GetDbOption(DbOptions dbOption)
		{
			return GetOptionValue(dbOption);
		}

		public virtual string GetStringOption(DbOptions dbkey, string value)
		{
			object option = GetOptionValue(dbkey);
			if (option is string[])
			{
				return string.Join(",", (string[])option);
			}
			return option == null ? value : Convert.ToString(option, CultureInfo.InvariantCulture);
		}

		public virtual bool GetBoolOption(DbOptions dbkey, bool value)
		{
			object option = GetOptionValue(dbkey);
			return option is bool ? (bool)option : option == null ? value : StringUtil.St(Convert.ToString(option, CultureInfo.InvariantCulture), value);
		}

		public virtual int GetIntOption(DbOptions dbkey, int value)
		{
			object option = GetOptionValue(dbkey);
			if (option is int)
			{
				return (int)option;
			}
			int parsed;
			return option != null && int.TryParse(Convert.ToString(option, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : value;
		}

		/// <summary>A list option as is; a text option split at commas.</summary>
		public virtual string[] GetStringArrayOption(DbOptions dbkey, string[] value)
		{
			object option = GetOptionValue(dbkey);
			if (option is string[])
			{
				return (string[])option;
			}
			return option == null ? value : Convert.ToString(option, CultureInfo.InvariantCulture).Split(',');
		}

		public string jw(DbOptions dbkey, string value)
		{
			return GetStringOption(dbkey, value);
		}

		public int jI(DbOptions dbkey, int value)
		{
			return GetIntOption(dbkey, value);
		}

		public bool jx(DbOptions dbkey, bool value)
		{
			return GetBoolOption(dbkey, value);
		}

		public virtual string GetDriverName()
		{
			return driverName;
		}

		/// <summary>The catalog is read from the property the driver names in its CatalogProperty option.</summary>
		public virtual string GetCatalogName()
		{
			return GetConnectionProperty(GetStringOption(DbOptions.CatalogProperty, "Database"));
		}

		public virtual string GetSchemaName()
		{
			return GetConnectionProperty("Schema");
		}

		public virtual ILogger GetLogger()
		{
			return logger;
		}

		public virtual void aY(int priority, LogCategory module, string fmt, params object[] args)
		{
			ILogger target = GetLogger();
			if (target != null)
			{
				target.Log(priority, module, fmt, args);
			}
		}

		[Obsolete]
		public virtual void WriteLog(string name, int level, string module, string args)
		{
			ILogger target = GetLogger();
			if (target != null)
			{
				target.Log(level, module, name + ": " + args);
			}
		}

		public virtual IDataAccess GetPrimaryAccess()
		{
			return primaryAccess;
		}

		public virtual IDataAccess GetSecondaryAccess()
		{
			return secondaryAccess;
		}

		/// <summary>The top of the data-access chain, where every statement enters.</summary>
		public IDataAccess TM()
		{
			return GetPrimaryAccess();
		}

		public IDataAccess TS()
		{
			return GetPrimaryAccess();
		}

		/// <summary>A command runner over the primary access, connected first when asked.</summary>
		public virtual DbCommandRunner OpenConnection(bool connect)
		{
			IDataAccess access = GetPrimaryAccess();
			if (connect)
			{
				access.Connect();
			}
			return new DbCommandRunner(access);
		}

		public virtual CatalogInfo[] GetCatalogs()
		{
			return GetPrimaryAccess().GetCatalogs();
		}

		public virtual SchemaInfo[] GetSchemas(string pattern)
		{
			return GetPrimaryAccess().GetSchemas(pattern);
		}

		public virtual TableInfo[] GetTables(string schemaPattern, string tableNamePattern, string tableType)
		{
			return GetPrimaryAccess().GetTables(GetCatalogName(), schemaPattern, tableNamePattern, new string[] { tableType ?? "TABLE" });
		}

		public virtual TableInfo[] GetViews(string schemaPattern, string viewNamePattern, string tableType)
		{
			return GetPrimaryAccess().GetTables(GetCatalogName(), schemaPattern, viewNamePattern, new string[] { tableType ?? "VIEW" });
		}

		public virtual ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			return GetPrimaryAccess().GetColumns(catalog, schema, table, null);
		}

		public virtual SpInfo[] GetProcedures(string schemaPattern, string spNamePattern, string spType)
		{
			return GetPrimaryAccess().GetProcedures(GetCatalogName(), schemaPattern, spNamePattern);
		}

		public virtual SpParameterInfo[] GetProcedureParameters(string schemaName, string procedureNamePattern, string procedureTypePattern)
		{
			return GetPrimaryAccess().GetProcedureParameters(GetCatalogName(), schemaName, procedureNamePattern);
		}

		/// <summary>The columns of each source table of the statement, by table name.</summary>
		public virtual IndexMap<string, ColumnList> GetParameterMap(SqlStatement statement)
		{
			IndexMap<string, ColumnList> map = new IndexMap<string, ColumnList>();
			SqlCollection<SqlTable> tables = SqlUtilities.GetSourceTables(statement);
			if (tables != null)
			{
				foreach (SqlTable table in tables)
				{
					ColumnInfo[] columns = GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
					if (columns != null)
					{
						map.Put(table.GetName(), new ColumnList(columns));
					}
				}
			}
			return map;
		}

		/// <summary>A function for local evaluation, found by the SQL name its ToString gives; a later one of the same name replaces it.</summary>
		public virtual void RegisterFunction(IFunction f)
		{
			functions[f.ToString()] = f;
		}

		public virtual FormulaEvaluationContext GetFormulaContext()
		{
			return new FormulaEvaluationContext(this as IDataConnection, null, null, null, new Dictionary<string, IFunction>(functions, StringComparer.OrdinalIgnoreCase), GetStringOption(DbOptions.SourceDatetimeStringFormat, null) != null);
		}

		public virtual IFormulaBuilder GetFormulaBuilder()
		{
			return FormulaBuilder.Instance;
		}

		/// <summary>The normalization steps named in the driver's NormalizationOptions option; unknown names are skipped.</summary>
		public virtual NormalizationOption GetNormalizationOption()
		{
			List<NormalizationOptions> enabled = new List<NormalizationOptions>();
			foreach (string name in GetStringArrayOption(DbOptions.NormalizationOptions, new string[0]))
			{
				NormalizationOptions step;
				if (Enum.TryParse(name.Trim(), true, out step))
				{
					enabled.Add(step);
				}
			}
			return new NormalizationOption(enabled);
		}

		public NormalizationOption Tw()
		{
			return GetNormalizationOption();
		}

		/// <summary>The primary access when it evaluates queries itself, otherwise an evaluator that lets the source run every query whole.</summary>
		public virtual IQueryEvaluation GetQueryEvaluation()
		{
			IQueryEvaluation evaluation = GetPrimaryAccess() as IQueryEvaluation;
			return evaluation ?? new WholeQueryEvaluation();
		}

		public IQueryEvaluation Tl()
		{
			return GetQueryEvaluation();
		}

		/// <summary>Not known to this connection; the data access that knows it answers instead.</summary>
		public virtual IFunctionResolver GetFunctionResolver(SqlStatement statement)
		{
			return GetPrimaryAccess() as IFunctionResolver;
		}

		/// <summary>Null: the source's date and time texts are read in the invariant formats.</summary>
		public virtual SourceDataTimeFormats GetDateTimeFormats()
		{
			return null;
		}

		public virtual ResultSetMode GetQueryBuilder()
		{
			return ResultSetMode.Default;
		}

		public virtual ResultSetMode GetStatementFormatter()
		{
			return ResultSetMode.Default;
		}

		/// <summary>The connection itself for a type it is, otherwise null.</summary>
		public virtual object GetService(Type clazz)
		{
			return clazz != null && clazz.IsInstanceOfType(this) ? this : null;
		}

		public virtual ConnectionDetails GetConnectionInfo()
		{
			return GetService(typeof(ConnectionDetails)) as ConnectionDetails;
		}

		public virtual ConnectionDataSource GetDataSource()
		{
			return GetService(typeof(ConnectionDataSource)) as ConnectionDataSource;
		}

		public virtual ConnectionTransactionScope GetTransactionScope()
		{
			return GetService(typeof(ConnectionTransactionScope)) as ConnectionTransactionScope;
		}

		public virtual ConnectionSessionState GetSessionState()
		{
			return GetService(typeof(ConnectionSessionState)) as ConnectionSessionState;
		}

		/// <summary>The data connection underneath; for a data connection, itself.</summary>
		public virtual DataConnection GetPrimaryConnection()
		{
			return this as DataConnection;
		}

		public DataConnection To()
		{
			return GetPrimaryConnection();
		}

		/// <summary>The "CacheOptions" property text.</summary>
		public string Td()
		{
			return GetConnectionProperty("CacheOptions");
		}

		/// <summary>The cache settings: the CacheOptions text with the cache driver and connection.</summary>
		public CacheOptions Tc()
		{
			return CacheOptions.O(Td(), GetConnectionProperty("CacheProvider"), GetConnectionProperty("CacheConnection"));
		}

		/// <summary>The record of the last statement run on this connection (see K).</summary>
		public ConnectionWrapper TT()
		{
			return this;
		}

		/// <summary>Keeps the last call, query and result, so that a macro run after it can read them.</summary>
		public void K(object call, SqlParser query, IResultSet result)
		{
			this.lastCall = call;
			this.lastQuery = query;
			this.lastResult = result;
		}

		/// <summary>Lets the source run every query as written.</summary>
		private sealed class WholeQueryEvaluation : IQueryEvaluation, IQueryEvaluationResult
		{
			public IQueryEvaluationResult CanExecute(SQLQuery query)
			{
				return this;
			}

			public ResultInfo GetResultInfo()
			{
				return ResultInfo.Complete;
			}

			public IndexMap<OperationRank, ItemList3<object>> GetUnsupportedOperations()
			{
				return new IndexMap<OperationRank, ItemList3<object>>();
			}

			public ItemList3<object> GetUnsupportedElements()
			{
				return new ItemList3<object>();
			}
		}
	}
}
