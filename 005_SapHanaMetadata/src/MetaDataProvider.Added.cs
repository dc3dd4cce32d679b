/*
 * Turns an IDataConnection's properties into an ADO.NET DbConnection and serves metadata reads and
 * statement runs over it. Each metadata or execution call first goes through Tj, which builds the
 * connection once through InitializeConnection (load the provider, build the connection string,
 * open, create the rewriter) and records that in aom; Disconnect clears the mark, so the next call
 * builds a fresh connection. Metadata methods read a provider schema collection into a SchemaRow
 * and map each row through a virtual Read hook that a subclass may override. Statements become
 * text through TextOf and GenerateSql, then DbCommands with @-prefixed parameters whose values
 * pass through ConvertValue. Query results come back as a ReaderResultSet that owns the command
 * and the reader.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A data access over an ADO.NET provider: it loads the provider (LoadProviderAssembly), opens
	/// a DbConnection (aoz) from the connection's properties, reads metadata from the provider's
	/// schema collections and runs statements as DbCommands with @-named parameters. Subclasses
	/// override the hooks for their source. Fields: aow the rebuild options, anw the cached
	/// provider options, aom whether the connection was initialised, aoa the statement rewriter,
	/// any the date and time formats. The trace levels anm, anl and ank are the log levels of
	/// metadata calls, column and table lookups, and errors.
	/// </summary>
	internal class MetaDataProvider : IDataAccess
	{
		/// <summary>
		/// Static fields initialise in textual order, so anm and anl must stay above
		/// ColumnsTraceLevel and TablesTraceLevel; moved below them, those copies would read 0.
		/// </summary>
		public static readonly int anm = 3;
		public static readonly int anl = 3;
		public static readonly int ank = 1;
		public static readonly int ColumnsTraceLevel = anl;
		public static readonly int TablesTraceLevel = anm;

		/// <summary>
		/// May be null; R then yields null and u logs nothing.
		/// </summary>
		protected readonly IDataConnection connection;
		/// <summary>
		/// Set in the constructor through a virtual call, so a subclass override of
		/// GetRebuildOptions runs before the subclass constructor body and must not rely on fields
		/// that body sets.
		/// </summary>
		protected RebuildOptions aow;
		protected ProviderOptions anw;
		/// <summary>
		/// Null until InitializeConnection runs; each reinitialisation after Disconnect replaces it
		/// with a new connection.
		/// </summary>
		protected DbConnection aoz;
		/// <summary>
		/// Set only at the end of a successful InitializeConnection; if loading the provider or
		/// Open throws, it stays false and the next Tj tries again.
		/// </summary>
		protected bool aom;
		/// <summary>
		/// Null before the first initialisation, so GenerateSql called earlier builds the statement
		/// without rewriting.
		/// </summary>
		protected SqlRewriter aoa;
		protected SourceDataTimeFormats any;

		public MetaDataProvider(IDataConnection connection)
		{
			this.connection = connection;
			this.aow = GetRebuildOptions();
		}

		// ---- hooks a source overrides ----

		public virtual RebuildOptions GetRebuildOptions()
		{
			// A subclass overrides this to change quoting and flags; A, hh, lj and GenerateSql all
			// read the result through aow.
			return new RebuildOptions("\"{0}\"", "@", true, false, true, false, false, false);
		}

		public virtual ProviderOptions GetConnectionOptions()
		{
			return new ProviderOptions();
		}

		/// <summary>
		/// The runtime class name, so each subclass gets its own name in log categories and error
		/// messages, and as the fallback provider when the "Provider" property is absent.
		/// </summary>
		public virtual string GetProviderName()
		{
			return GetType().Name;
		}

		public virtual string GetDialectName()
		{
			return GetProviderName();
		}

		/// <summary>The provider named by the connection's "Provider" property (see ProviderAssembly).</summary>
		protected internal virtual ProviderAssembly LoadProviderAssembly(string name, string path, IndexMap<string, string> properties)
		{
			// Looks the provider up by name alone; path and properties are passed along for
			// overrides.
			return ProviderAssembly.W(name);
		}

		protected internal virtual SqlRewriter CreateRewriter()
		{
			// No rewriter by default, so GenerateSql builds statements as they are.
			return null;
		}

		/// <summary>name=value; for every property given.</summary>
		protected internal virtual string BuildConnectionString(IndexMap<string, string> properties)
		{
			// The builder quotes values that contain separators such as ';', so each property
			// stays one entry in the result.
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			foreach (string key in properties.Keys)
			{
				builder[key] = properties[key];
			}
			return builder.ConnectionString;
		}

		/// <summary>Opens the provider's connection from the properties the provider options name.</summary>
		protected internal virtual void InitializeConnection(bool open)
		{
			IndexMap<string, string> properties = new IndexMap<string, string>();
			// Only properties named in the options are copied, and those without a value are
			// skipped, so they never reach the connection string.
			foreach (string name in GetConnectionOptions().P)
			{
				string value = R(name);
				if (value != null)
				{
					properties.Put(name, value);
				}
			}
			// The "Provider" connection property wins; without it the provider name is used.
			// "ProviderPath" may be null.
			ProviderAssembly provider = LoadProviderAssembly(R("Provider") ?? GetProviderName(), R("ProviderPath"), properties);
			aoz = provider.CreateConnection();
			// The connection string is set after the provider creates the connection, so the
			// provider's own DbConnection type parses it.
			aoz.ConnectionString = BuildConnectionString(properties);
			if (open)
			{
				aoz.Open();
			}
			// Marked initialised even when open is false, so Tj will not open it later;
			// TestConnection opens such a connection.
			aom = true;
			// The rewriter is created last, so it exists only once the connection is fully set up.
			aoa = CreateRewriter();
		}

		public virtual CatalogInfo[] GetCatalogs()
		{
			Tj();
			// Catalogs come from the connection's current database: an empty array when Database
			// is null or empty, else one entry.
			return string.IsNullOrEmpty(aoz.Database) ? new CatalogInfo[0] : new CatalogInfo[] { new CatalogInfo(aoz.Database, null) };
		}

		public virtual SchemaInfo[] GetSchemas(string catalog)
		{
			Tj();
			// No restrictions are passed, so every schema the provider lists is returned, whatever
			// catalog is asked for.
			SchemaRow rows = new SchemaRow(aoz.GetSchema("Schemas"));
			ItemList3<SchemaInfo> schemas = new ItemList3<SchemaInfo>();
			while (rows.MoveNext())
			{
				schemas.Add(new SchemaInfo(rows.H("TABLE_CATALOG", catalog), rows.H("TABLE_SCHEMA", rows.v("SCHEMA_NAME")), null));
			}
			return schemas.ToArray();
		}

		protected internal virtual TableInfo[] GetTables(string catalog, string schema, bool tables)
		{
			Tj();
			// Restrictions follow the collection order catalog, schema, table, type; the table
			// name is left open and the type picks base tables or views.
			return B(new SchemaRow(aoz.GetSchema("Tables", new string[] { catalog, schema, null, tables ? "BASE TABLE" : "VIEW" })), catalog, schema, tables);
		}

		internal virtual ItemList3<string> ReadPrimaryKeyNames(string catalog, string schema, string table)
		{
			Tj();
			// These names feed ReadColumnInfo, which flags key columns by name.
			return W(new SchemaRow(aoz.GetSchema("PrimaryKeys", new string[] { catalog, schema, table })), catalog, schema, table);
		}

		public virtual ColumnInfo[] GetColumns(string catalog, string schema, string table, string column)
		{
			Tj();
			// Logged at the column trace level through u.
			u(StringUtil.Hx("Invoking getColumns({0}, {1}, {2})", new string[] { catalog, schema, table }), anl);
			SchemaRow rows = new SchemaRow(aoz.GetSchema("Columns", new string[] { catalog, schema, table, column }));
			// Each call makes two schema reads: the columns, then the primary-key names of the
			// same table.
			return e(rows, ReadPrimaryKeyNames(catalog, schema, table), catalog, schema, table);
		}

		public virtual ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int direction)
		{
			Tj();
			// direction is not passed on; each row goes through ReadForeignKeyInfo.
			return C(new SchemaRow(aoz.GetSchema("ForeignKeys", new string[] { catalog, schema, table })), schema, table);
		}

		public virtual PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table)
		{
			Tj();
			return F(new SchemaRow(aoz.GetSchema("PrimaryKeys", new string[] { catalog, schema, table })), schema, table);
		}

		/// <summary>The SQL text of a statement: from the inner provider when there is one, else through the rewriter and the builder.</summary>
		public virtual string GenerateSql(SqlStatement statement)
		{
			MetaDataProvider inner = t();
			if (inner != null)
			{
				// With an inner provider, its own rewriter and options decide the text; this
				// instance's aoa and aow are not used.
				return inner.GenerateSql(statement);
			}
			if (aoa != null)
			{
				// The rewriter gets a parser over the statement before the builder runs.
				aoa.Modify(new SqlParser(statement));
			}
			SqlBuilder builder = SqlBuilder.CreateBuilder();
			builder.SetBuildOptions(aow);
			return builder.Build(statement);
		}

		/// <summary>Writes the rows of a result into a table, creating it first when the options ask (see RecordBatchInserter).</summary>
		public virtual ResultWrapper WrapResultSet(IResultSet resultSet, SqlTable table, QueryOptions options)
		{
			// A new DbCommandRunner over this provider is made on each call.
			return new RecordBatchInserter(new DbCommandRunner(this)).ExecuteInsertBatch(resultSet, table, options);
		}

		public virtual void DropTableIfExists(SqlTable table, bool ignoreMissing)
		{
			ColumnInfo[] columns = null;
			try
			{
				// Existence is checked by reading the columns; an exception from the lookup is
				// rethrown unless ignoreMissing is set.
				columns = GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName(), null);
			}
			catch (Exception)
			{
				if (!ignoreMissing)
				{
					throw;
				}
			}
			// DROP runs only when columns were found; when the lookup returns an empty array
			// nothing happens and no error is raised, even when ignoreMissing is false.
			if (columns != null && columns.Length > 0)
			{
				PK(new SQLQuery(new SqlParser("DROP TABLE " + lj(table))), new QueryParameterCollection());
			}
		}

		public virtual void MergeTable(SqlTable source, SqlTable target, QueryOptions options)
		{
			// The base class refuses in every case; a subclass must override to support merging.
			throw new MetaException(MessageFormatter2.O("The merge operation is not supported in {0} data base.", new object[] { GetDialectName() }));
		}

		/// <summary>Creates target with the columns of source, dropping an old target first when asked.</summary>
		public virtual SqlTable CreateTableLike(SqlTable source, SqlTable target, bool dropExisting, QueryOptions options)
		{
			DbCommandRunner runner = new DbCommandRunner(this);
			if (dropExisting)
			{
				// The old target is handled before the create, so the create does not meet it.
				ColumnFilter.PrepareTable(runner, target);
			}
			// The column layout is read from source over this connection through GetColumns; the
			// empty type table from BuildTypeMappings is passed unless overridden.
			ColumnFilter.CreateTable(runner, target, GetColumns(source.GetCatalog(), source.GetSchema(), source.GetName(), null), null, BuildTypeMappings(), options);
			return target;
		}

		/// <summary>A column of the provider's "Columns" schema collection.</summary>
		protected internal virtual ColumnInfo ReadColumnInfo(SchemaRow row, ItemList3<string> columns, string catalog, string schema, string table)
		{
			string name = row.v("COLUMN_NAME");
			// The code comes from the type name through QN, e.g. "BIGINT" gives 12.
			int dataType = QN(row.v("DATA_TYPE"));
			int size = row.X("CHARACTER_MAXIMUM_LENGTH", DefaultSizes.P(dataType));
			ItemList3<string> extra = new ItemList3<string>();
			// The extra list carries the pair "SystemDataType" and the source's own type name, so
			// the raw name travels with the column beside the mapped code.
			extra.Add("SystemDataType");
			extra.Add(row.v("DATA_TYPE"));
			// The key flag is true only when the name is among the primary-key names; a null list
			// marks no key.
			return new ColumnInfo(row.X("ORDINAL_POSITION"), row.H("TABLE_CATALOG", catalog), row.H("TABLE_SCHEMA", schema), row.H("TABLE_NAME", table), name, dataType, 0, size,
				row.X("NUMERIC_PRECISION", DefaultSizes.D(dataType, size)), row.X("NUMERIC_SCALE", 0), false, false, false, StringUtil.St(row.v("IS_NULLABLE"), true), false,
				columns != null && columns.Contains(name), false, null, row.v("COLUMN_DEFAULT"), extra);
		}

		/// <summary>The value bound for a parameter: null becomes DBNull.</summary>
		public virtual object ConvertValue(object value, int dataType, int index)
		{
			// DBNull.Value is the ADO.NET marker for SQL NULL in a parameter; dataType and index
			// are there for overrides.
			return value ?? DBNull.Value;
		}

		protected internal virtual object ReadValue(IDataReader reader, int index, int dataType)
		{
			// The inverse of ConvertValue: DBNull comes back as null. dataType is ignored here.
			return reader.IsDBNull(index) ? null : reader.GetValue(index);
		}

		protected internal virtual SpInfo ReadProcedureInfo(SchemaRow row, string catalog, string schema)
		{
			return new SpInfo(row.H("ROUTINE_CATALOG", catalog), row.H("ROUTINE_SCHEMA", schema), row.v("ROUTINE_NAME"), row.v("ROUTINE_TYPE"), null, null);
		}

		protected internal virtual SpParameterInfo ReadProcedureParameter(SchemaRow row, string catalog, string schema, string procedure)
		{
			int dataType = QN(row.v("DATA_TYPE"));
			int size = row.X("CHARACTER_MAXIMUM_LENGTH", DefaultSizes.P(dataType));
			// Only the exact mode "OUT" gives 4; "IN", "INOUT" and a missing mode give 1. The type
			// name is rebuilt from the code with hY, so "BIGINT" stays "BIGINT" while an unmatched
			// name becomes "VARCHAR".
			return new SpParameterInfo(row.X("ORDINAL_POSITION"), row.v("PARAMETER_NAME"), row.H("SPECIFIC_CATALOG", catalog), row.H("SPECIFIC_SCHEMA", schema), row.H("SPECIFIC_NAME", procedure), row.v("PARAMETER_NAME"),
				"OUT".Equals(row.v("PARAMETER_MODE")) ? 4 : 1, dataType, size, row.X("NUMERIC_PRECISION", DefaultSizes.D(dataType, size)), row.X("NUMERIC_SCALE", 0), true, false, hY(dataType), null, null);
		}

		protected internal virtual string BuildMaxQuery(string column, string catalog, string schema, string table)
		{
			// The column text goes in as given while the table is quoted by lj; column ID gives
			// "SELECT MAX(ID) AS ID FROM " and the quoted table.
			return "SELECT MAX(" + column + ") AS " + column + " FROM " + lj(SqlTable.CreateBuilder(catalog, schema, table).Build());
		}

		/// <summary>The provider's type table (TypeMapping2 rows); empty when it writes plain SQL types.</summary>
		protected internal virtual ValueList BuildTypeMappings()
		{
			return new ValueList();
		}

		protected internal virtual ForeignKeyInfo ReadForeignKeyInfo(SchemaRow row, string schema, string table)
		{
			// Column names follow the PKTABLE_ and FKTABLE_ layout; a provider whose ForeignKeys
			// collection names them otherwise needs an override.
			return new ForeignKeyInfo(row.A("KEY_SEQ"), row.v("PKTABLE_CAT"), row.v("PKTABLE_SCHEM"), row.v("PKTABLE_NAME"), row.v("PKCOLUMN_NAME"), row.v("FKTABLE_CAT"), row.H("FKTABLE_SCHEM", schema), row.H("FKTABLE_NAME", table), row.v("FKCOLUMN_NAME"), row.v("PK_NAME"), row.v("FK_NAME"), row.X("DEFERRABILITY"), null);
		}

		protected internal virtual PrimaryKeyInfo ReadPrimaryKeyInfo(SchemaRow row, string schema, string table)
		{
			// Reads TABLE_CAT, TABLE_SCHEM and TABLE_NAME; a provider with other column names
			// needs an override.
			return new PrimaryKeyInfo(row.A("KEY_SEQ"), row.v("PK_NAME"), row.v("TABLE_CAT"), row.H("TABLE_SCHEM", schema), row.H("TABLE_NAME", table), row.v("COLUMN_NAME"), null);
		}

		/// <summary>One result column per reader field, from the reader's schema table.</summary>
		protected internal virtual ItemList3<MetaInfo> ReadMetaInfos(IDataReader reader, SqlStatement statement)
		{
			ItemList3<MetaInfo> infos = new ItemList3<MetaInfo>();
			for (int i = 0; i < reader.FieldCount; i++)
			{
				// An origin table is looked up only when the parsed select list has as many
				// columns as the reader has fields, so index i names the same column on both
				// sides; two parsed columns against three fields give no table for any field.
				SqlTable table = statement != null && statement.GetColumns() != null && statement.GetColumns().Size() == reader.FieldCount ? xu(statement, i) : null;
				// The code comes from the CLR field type, so an Int64 field gives 12 and an
				// unlisted type gives 16.
				int dataType = TypeCodeOf(reader.GetFieldType(i));
				// The reader's name is used as both name and label; size, precision and scale come
				// from the defaults for the type.
				infos.Add(new MetaInfo(i, null, null, table == null ? null : table.GetName(), table == null ? null : table.GetAlias(), reader.GetName(i), reader.GetName(i), dataType, 0,
					DefaultSizes.P(dataType), DefaultSizes.D(dataType, DefaultSizes.P(dataType)), DefaultSizes.W(dataType), false, false, false, true, false, false, false, null, null, null));
			}
			return infos;
		}

		// ---- helpers ----

		/// <summary>Opens the connection on first use.</summary>
		protected void Tj()
		{
			// Only aom is checked, not aoz.State, so a connection that closed on its own is not
			// reopened here.
			if (!aom)
			{
				InitializeConnection(true);
			}
		}

		protected void u(string message, int level)
		{
			// Without a connection or a logger the message is dropped.
			ILogger logger = connection == null ? null : connection.GetLogger();
			if (logger != null)
			{
				logger.Log(level, LogCategory.K.J(GetProviderName()), message, new object[0]);
			}
		}

		/// <summary>A connection property.</summary>
		protected string R(string name)
		{
			return connection == null ? null : connection.GetConnectionProperty(name);
		}

		/// <summary>The inner provider a source delegates to; none here.</summary>
		protected virtual MetaDataProvider t()
		{
			// GenerateSql hands its work to whatever a subclass returns here.
			return null;
		}

		/// <summary>Whether the source supports MERGE: its "SupportsMerge" property.</summary>
		protected bool D()
		{
			return StringUtil.St(R("SupportsMerge"), false);
		}

		/// <summary>A name as the source stores it: upper case when it stores upper-case identifiers.</summary>
		protected string A(string name)
		{
			// Null passes through; upper-casing uses the invariant culture, so "orders" becomes
			// "ORDERS" when the options ask for it.
			return name != null && aow.GetStoresUpperCaseIdentifiers() ? name.ToUpperInvariant() : name;
		}

		/// <summary>A quoted identifier.</summary>
		protected string hh(string name)
		{
			// Null stays null; otherwise quoting follows aow.
			return name == null ? null : aow.QuoteIdentifier(name);
		}

		/// <summary>A table as SQL text, quoted by the rebuild options.</summary>
		protected string lj(SqlTable table)
		{
			// A fresh builder with aow on each call, as in GenerateSql.
			SqlBuilder builder = SqlBuilder.CreateBuilder();
			builder.SetBuildOptions(aow);
			return builder.BuildTable(table);
		}

		/// <summary>Whether a type name is searchable: "false" for large objects, "true" otherwise.</summary>
		protected string jl(int dataType, string typeName)
		{
			// dataType is not used; "NCLOB" and "xml" give "false", while "VARCHAR" and a null
			// name give "true".
			string upper = typeName == null ? "" : typeName.ToUpperInvariant();
			return upper.Contains("LOB") || upper.Contains("XML") ? "false" : "true";
		}

		/// <summary>The data type code of a source type name.</summary>
		protected internal virtual int QN(string typeName)
		{
			string upper = typeName == null ? "" : typeName.ToUpperInvariant();
			// Matching is by substring of the upper-cased name, so order matters: BIGINT, SMALLINT
			// and TINYINT are tested before INT, and "DATETIME" meets the timestamp test before
			// DATE or TIME. "decimal(10,2)" gives 7.
			if (upper.Contains("BIGINT")) return 12;
			if (upper.Contains("SMALLINT")) return 10;
			if (upper.Contains("TINYINT")) return 2;
			if (upper.Contains("INT")) return 11;
			if (upper.Contains("DEC") || upper.Contains("NUMERIC")) return 7;
			if (upper.Contains("DOUBLE")) return 8;
			if (upper.Contains("REAL") || upper.Contains("FLOAT")) return 15;
			if (upper.Contains("TIMESTAMP") || upper.Contains("DATETIME")) return 6;
			if (upper.Contains("DATE")) return 5;
			if (upper.Contains("TIME")) return 17;
			// "BIT" counts only as the whole name.
			if (upper.Contains("BOOL") || upper == "BIT") return 3;
			if (upper.Contains("BINARY") || upper.Contains("BLOB")) return 1;
			if (upper.Contains("UUID") || upper.Contains("GUID")) return 9;
			// Anything unmatched, null included, gives 16, which hY turns into "VARCHAR".
			return 16;
		}

		/// <summary>The SQL type name of a data type code.</summary>
		public static string hY(int dataType)
		{
			// The codes match QN and TypeCodeOf, so a name read by QN and written by hY comes back
			// the same for the listed types; 21 also gives "DECIMAL", and any code not listed
			// gives "VARCHAR".
			switch (dataType)
			{
				case 1: return "VARBINARY";
				case 2: return "TINYINT";
				case 3: return "BOOLEAN";
				case 5: return "DATE";
				case 6: return "TIMESTAMP";
				case 7:
				case 21: return "DECIMAL";
				case 8: return "DOUBLE";
				case 9: return "UUID";
				case 10: return "SMALLINT";
				case 11: return "INTEGER";
				case 12: return "BIGINT";
				case 15: return "REAL";
				case 17: return "TIME";
				default: return "VARCHAR";
			}
		}

		/// <summary>The table the i-th select column comes from: its own table, the only table of the statement, or null.</summary>
		public static SqlTable xu(SqlStatement statement, int index)
		{
			SqlColumn column = statement.GetColumns().Get(index);
			// A table given on the column itself wins.
			if (column.GetTable() != null)
			{
				return column.GetTable();
			}
			SqlTable table = statement.GetTable();
			// The statement's table is used only for a single source table without joins and a
			// plain column whose expression is the column itself; a computed column gets null.
			return table != null && !table.HasJoin() && table.IsSourceTable() && column.GetExpr() == column ? table : null;
		}

		public static SqlTable ResolveColumnOrigin(SqlStatement statement, int index)
		{
			// A public name for xu.
			return xu(statement, index);
		}

		public static bool xx(object value, bool defaultValue)
		{
			// Null and DBNull give the default, a bool is returned as it is, and any other value
			// goes through its invariant string form.
			return value == null || value == DBNull.Value ? defaultValue : value is bool ? (bool)value : StringUtil.St(Convert.ToString(value, CultureInfo.InvariantCulture), defaultValue);
		}

		public static int F(object value, int defaultValue)
		{
			// Convert.ToInt32 throws for text that is not a number and rounds fractions to even:
			// "42" gives 42, 2.5 gives 2.
			return value == null || value == DBNull.Value ? defaultValue : Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		/// <summary>The data type code of a CLR type.</summary>
		protected static int TypeCodeOf(Type type)
		{
			// Types must match exactly; any other type, such as DateTimeOffset, falls to 16.
			if (type == typeof(string)) return 16;
			if (type == typeof(bool)) return 3;
			if (type == typeof(byte)) return 2;
			if (type == typeof(short)) return 10;
			if (type == typeof(int)) return 11;
			if (type == typeof(long)) return 12;
			if (type == typeof(float)) return 15;
			if (type == typeof(double)) return 8;
			if (type == typeof(decimal)) return 7;
			if (type == typeof(DateTime)) return 6;
			if (type == typeof(TimeSpan)) return 17;
			if (type == typeof(Guid)) return 9;
			if (type == typeof(byte[])) return 1;
			return 16;
		}

		/// <summary>The names in the COLUMN_NAME column of a primary-key collection.</summary>
		protected ItemList3<string> W(SchemaRow rows, string catalog, string schema, string table)
		{
			// catalog, schema and table are not used; names keep the provider's row order.
			ItemList3<string> names = new ItemList3<string>();
			while (rows.MoveNext())
			{
				names.Add(rows.v("COLUMN_NAME"));
			}
			return names;
		}

		protected TableInfo[] B(SchemaRow rows, string catalog, string schema, bool tables)
		{
			ItemList3<TableInfo> infos = new ItemList3<TableInfo>();
			while (rows.MoveNext())
			{
				// The type label follows the tables flag, not the row.
				infos.Add(new TableInfo(rows.H("TABLE_CATALOG", catalog), rows.H("TABLE_SCHEMA", schema), rows.v("TABLE_NAME"), tables ? "TABLE" : "VIEW", null, rows.v("REMARKS"), false, null));
			}
			return infos.ToArray();
		}

		protected ColumnInfo[] e(SchemaRow rows, ItemList3<string> keys, string catalog, string schema, string table)
		{
			ItemList3<ColumnInfo> columns = new ItemList3<ColumnInfo>();
			while (rows.MoveNext())
			{
				// Each row is mapped with the key names, so key columns get flagged.
				columns.Add(ReadColumnInfo(rows, keys, catalog, schema, table));
			}
			return columns.ToArray();
		}

		protected ForeignKeyInfo[] C(SchemaRow rows, string schema, string table)
		{
			ItemList3<ForeignKeyInfo> keys = new ItemList3<ForeignKeyInfo>();
			while (rows.MoveNext())
			{
				keys.Add(ReadForeignKeyInfo(rows, schema, table));
			}
			return keys.ToArray();
		}

		protected PrimaryKeyInfo[] F(SchemaRow rows, string schema, string table)
		{
			ItemList3<PrimaryKeyInfo> keys = new ItemList3<PrimaryKeyInfo>();
			while (rows.MoveNext())
			{
				keys.Add(ReadPrimaryKeyInfo(rows, schema, table));
			}
			return keys.ToArray();
		}

		/// <summary>Runs a query and reads all of its rows.</summary>
		protected SchemaRow v(string sql, QueryParameterCollection parameters)
		{
			// Opens the connection lazily, like every public call.
			Tj();
			using (DbCommand command = CreateCommand(sql, parameters))
			using (DbDataReader reader = command.ExecuteReader())
			{
				// All rows are loaded into a DataTable before the reader and command are disposed,
				// so the returned rows stay readable afterwards.
				DataTable table = new DataTable();
				table.Load(reader);
				return new SchemaRow(table);
			}
		}

		/// <summary>Runs a statement that returns no rows.</summary>
		protected void PK(SQLQuery query, QueryParameterCollection parameters)
		{
			Tj();
			// The text comes from TextOf: the original SQL when the parser kept it, else generated
			// SQL.
			using (DbCommand command = CreateCommand(TextOf(query.GetQuery()), parameters))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>A timestamp column as DateTime.</summary>
		protected object Pi(IDataReader reader, int index, SourceDataTimeFormats formats)
		{
			// formats is not used; conversion uses the invariant culture, so string values must be
			// in an invariant date format.
			return reader.IsDBNull(index) ? null : Convert.ToDateTime(reader.GetValue(index), CultureInfo.InvariantCulture);
		}

		/// <summary>A binary column read whole.</summary>
		protected object e(IDataReader reader, int index)
		{
			if (reader.IsDBNull(index))
			{
				return null;
			}
			object value = reader.GetValue(index);
			// A byte array is returned as it is; any other value is read as Base64 text, so "AQI="
			// gives the bytes 1 and 2 and text that is not valid Base64 throws FormatException.
			return value is byte[] ? value : Convert.FromBase64String(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		private string TextOf(SqlParser parser)
		{
			// The original text is preferred, so the rewriter and the builder run only for
			// statements that have no original text.
			return parser.GetOriginal() ?? GenerateSql(parser.GetStatement());
		}

		private DbCommand CreateCommand(string sql, QueryParameterCollection parameters)
		{
			DbCommand command = aoz.CreateCommand();
			command.CommandText = sql;
			// A null parameter collection gives a command without parameters.
			for (int i = 0; parameters != null && i < parameters.Size(); i++)
			{
				QueryParameter parameter = parameters.Get(i);
				DbParameter p = command.CreateParameter();
				// "@" is added only when missing: "id" becomes "@id", "@id" stays.
				p.ParameterName = parameter.GetName().StartsWith("@") ? parameter.GetName() : "@" + parameter.GetName();
				// The value goes through ConvertValue with the parameter's position.
				p.Value = ConvertValue(parameter.GetOriginalValue(), parameter.GetDataType(), i);
				command.Parameters.Add(p);
			}
			return command;
		}

		// ---- IDataAccess ----

		public void Connect()
		{
			// Builds and opens the connection without running anything.
			Tj();
		}

		public void Disconnect()
		{
			// Only closes the connection; clearing aom makes the next Tj build a new one.
			if (aoz != null)
			{
				aoz.Close();
			}
			aom = false;
		}

		/// <summary>
		/// Nothing to reset: no state is cleared here.
		/// </summary>
		public void Reset()
		{
		}

		public void TestConnection()
		{
			Tj();
			// Also opens a connection that InitializeConnection set up with open false.
			if (aoz.State != ConnectionState.Open)
			{
				aoz.Open();
			}
		}

		public IDataAccess GetNext()
		{
			// No chained access follows this one.
			return null;
		}

		/// <summary>Auto-commit is always on: every command runs in its own transaction.</summary>
		public bool GetAutoCommit()
		{
			return true;
		}

		public void SetAutoCommit(bool autoCommit)
		{
			// Turning auto-commit on is accepted silently; turning it off throws.
			if (!autoCommit)
			{
				throw new MetaException("Transactions are not supported by the " + GetProviderName() + " provider.");
			}
		}

		public void BeginTransaction()
		{
			throw new MetaException("Transactions are not supported by the " + GetProviderName() + " provider.");
		}

		/// <summary>
		/// Nothing to commit, since each command commits on its own.
		/// </summary>
		public void CommitTransaction()
		{
		}

		public void RollbackTransaction()
		{
			throw new MetaException("Transactions are not supported by the " + GetProviderName() + " provider.");
		}

		public int GetIsolationLevel()
		{
			// The setter below ignores its value, so this stays 0.
			return 0;
		}

		public void SetIsolationLevel(int level)
		{
		}

		public TableInfo[] GetTables(string catalog, string schema, string table, string[] types)
		{
			ItemList3<TableInfo> result = new ItemList3<TableInfo>();
			// A null types array asks for both kinds.
			bool views = types == null || Array.Exists(types, type => StringUtil.SD(type, "VIEW"));
			bool tables = types == null || Array.Exists(types, type => StringUtil.SD(type, "TABLE"));
			if (tables)
			{
				// Tables are listed before views in the result.
				result.AddRange(GetTables(catalog, schema, true));
			}
			if (views)
			{
				result.AddRange(GetTables(catalog, schema, false));
			}
			if (table != null)
			{
				// The table-name filter runs after the fetch, so both collections are read in full
				// for the schema first.
				result.RemoveAll(info => !StringUtil.SD(info.GetTableName(), table));
			}
			return result.ToArray();
		}

		public IndexInfo[] GetIndexes(string catalog, string schema, string table)
		{
			// No index information is read; the result is always empty.
			return new IndexInfo[0];
		}

		public SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			Tj();
			// Restrictions are catalog, schema and routine name, in that order.
			SchemaRow rows = new SchemaRow(aoz.GetSchema("Procedures", new string[] { catalog, schema, procedure }));
			ItemList3<SpInfo> infos = new ItemList3<SpInfo>();
			while (rows.MoveNext())
			{
				infos.Add(ReadProcedureInfo(rows, catalog, schema));
			}
			return infos.ToArray();
		}

		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			Tj();
			SchemaRow rows = new SchemaRow(aoz.GetSchema("ProcedureParameters", new string[] { catalog, schema, procedure }));
			ItemList3<SpParameterInfo> infos = new ItemList3<SpParameterInfo>();
			while (rows.MoveNext())
			{
				infos.Add(ReadProcedureParameter(rows, catalog, schema, procedure));
			}
			return infos.ToArray();
		}

		public SpInfo[] GetFunctions(string catalog, string schema, string function)
		{
			// Functions are read from the same Procedures collection, so procedures and functions
			// share one list.
			return GetProcedures(catalog, schema, function);
		}

		public SpParameterInfo[] GetFunctionParameters(string catalog, string schema, string function)
		{
			return GetProcedureParameters(catalog, schema, function);
		}

		public IDataStatement CreateStatement(SQLQuery query)
		{
			// The statement just holds the connection and the query; PrepareQuery then returns
			// null.
			return new FallbackStatement(connection, query);
		}

		public PreparedResult PrepareQuery(IDataStatement statement)
		{
			return null;
		}

		public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters)
		{
			// A limit of 0 means every row is read.
			return ExecuteQuery(statement, parameters, 0);
		}

		/// <summary>Runs the statement's SQL; a positive maxRows stops reading after that many rows.</summary>
		public IResultSet ExecuteQuery(IDataStatement statement, QueryParameterCollection parameters, int maxRows)
		{
			Tj();
			SqlParser parser = statement.GetQuery().GetQuery();
			DbCommand command = CreateCommand(TextOf(parser), parameters);
			// The command and reader go to the result set, which disposes them on Close; until the
			// caller closes it, the reader stays open.
			return new ReaderResultSet(this, command, command.ExecuteReader(), parser.GetStatement(), maxRows);
		}

		public void CancelQuery(IDataStatement statement)
		{
		}

		/// <summary>A forward result over an open data reader; closing it closes the reader and its command.</summary>
		private sealed class ReaderResultSet : IResultSet
		{
			private readonly MetaDataProvider provider;
			private readonly DbCommand command;
			private readonly DbDataReader reader;
			private readonly int maxRows;
			private readonly ColumnInfo[] metadata;
			private int rows;

			public ReaderResultSet(MetaDataProvider provider, DbCommand command, DbDataReader reader, SqlStatement statement, int maxRows)
			{
				this.provider = provider;
				this.command = command;
				this.reader = reader;
				this.maxRows = maxRows;
				// Metadata is read once, at construction, from the open reader.
				this.metadata = provider.ReadMetaInfos(reader, statement).ToArray();
			}

			public bool Previous() { return false; }

			public bool Next()
			{
				// The limit is checked before Read, so with maxRows 2 the third Next returns false
				// without consuming a row.
				if (maxRows > 0 && rows >= maxRows || !reader.Read())
				{
					return false;
				}
				rows++;
				return true;
			}

			/// <summary>Only the position before the first row, while no row was read, is reachable.</summary>
			public bool Absolute(int row)
			{
				// Absolute(-1) is true only before the first Next; every other row number gives
				// false.
				return row == -1 && rows == 0;
			}

			public void Close()
			{
				// The reader is disposed before the command that produced it.
				reader.Dispose();
				command.Dispose();
			}

			public ColumnInfo[] GetMetadata() { return metadata; }
			/// <summary>
			/// Each value is read with the column's mapped type code, which ReadValue overrides may
			/// use.
			/// </summary>
			public object GetValue(int column) { return provider.ReadValue(reader, column, metadata[column].GetDataType()); }
			public object GetValue(int column, int dataType) { return provider.ReadValue(reader, column, dataType); }
			public int GetColumnCount() { return metadata.Length; }
			/// <summary>
			/// ADO.NET reports -1 here for a SELECT.
			/// </summary>
			public int GetRowsAffected() { return reader.RecordsAffected; }
			/// <summary>
			/// Watchers are ignored, since results are not paged.
			/// </summary>
			public void AddNextPageWatcher(INextPageWatcher watcher) { }
		}
	}
}
