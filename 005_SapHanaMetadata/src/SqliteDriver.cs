/*
 * Turns database metadata into column and table descriptions, copies rows between tables, filters
 * schema columns and converts binary JSON to text. The SQLite, FileMaker and Firebird dialects
 * each query their database's own catalog, then pass the rows to CreateColumnInfo overrides or
 * base builders that produce ColumnInfo objects. RecordBatchInserter prepares one parameterized
 * INSERT and runs it once per source row. ColumnFilterEvents drops columns by name prefix when a
 * schema transform fires. JsonbDecoder walks a byte buffer using static fields, which every ToJson
 * call resets before decoding.
 */
using System;
using System.Data;
using System.Text;
using EvdeFen.Sql;

namespace SapHana.Metadata
{
	internal sealed class SqliteDialect : SqlDialectBase
	{
		public SqliteDialect(IDataConnection impl) : base(impl)
		{
		}

		public override ColumnInfo[] GetColumns(string catalog, string schema, string table, String columnNameWildCard)
		{
			CheckAPI();

			Log(StringUtil.Format("Invoking getColumns({0}, {1}, {2})", new String[]{catalog, schema, table}), MetaDataProvider.ColumnsTraceLevel);

			// Single quotes are doubled so the name stays one SQL string literal; for example,
			// O'Brien becomes 'O''Brien'. A null table concatenates as nothing, giving an empty
			// quoted name.
			String query = "PRAGMA table_info('" + (table == null ? null : table.Replace("'", "''")) + "')";
			SchemaRow ciResult = QueryInt(query, null);
			// This key list starts empty and nothing is added to it in this method.
			ItemList3<String>  primaryKeys = new ItemList3<String>();

			return GetColumnsFromResultSet(ciResult, primaryKeys, catalog, schema, table);
		}

		public override String ProviderName()
		{
			return "DotNetCoreSqlite";
		}

		protected internal override TableInfo[] GetTables(String catalog, String schema, bool returnTables)
		{
			CheckAPI();
			Log(StringUtil.Format("Invoking getTables({0}, {1})", new String[]{catalog, schema}), MetaDataProvider.TablesTraceLevel);

			// In LIKE the underscore matches any one character, so any name made of 'sqlite'
			// followed by at least one more character is excluded, not only names with a literal
			// underscore.
			String query = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'";
			SchemaRow results = QueryInt(query, null);

			return GetTablesFromResultSet(results, catalog, schema, returnTables);
		}

		public static Boolean IsSqliteConnection(String driverName)
		{
			// Null or empty driver names return false before either substring test runs.
			return !StringUtil.IsEmpty(driverName) && (StringUtil.Contains(driverName, "sqlite") || StringUtil.Contains(driverName, "Microsoft.Data.Sqlite"));
		}

		protected internal override ProviderAssembly CreateProvider(String databaseProductName, String databaseProductVersion, IndexMap<String, String> additionalDialects)
		{
			// The product name, version and additional dialects are ignored; the provider always
			// comes from the same namespace.
			return ProviderAssembly.FromNamespace("Microsoft.Data.Sqlite");
		}
	}

	/// <summary>
	/// Reads column metadata from the FileMaker_Fields table, reads type-1 values as chunked bytes
	/// and builds SQL with '?' parameters and without LIMIT or OFFSET.
	/// </summary>
	internal class FileMakerDialect : DialectBase
	{

		public FileMakerDialect(IDataConnection impl) : base(impl)
		{
		}

		public override ColumnInfo[] GetColumns(String catalog, String schema, String table, String columnNameWildCard)
		{
			// Summary and Calculated field classes become ISREADONLY 1 and every other class
			// becomes 0. The aliases match the names CreateColumnInfo reads back.
			String query = "SELECT ROWID, TableName as TABLE_NAME, FieldName as COLUMN_NAME, FieldType as DATA_TYPE, " +
						   "CASE FieldClass WHEN 'Summary' THEN 1 WHEN 'Calculated' THEN 1 ELSE 0 END AS ISREADONLY " +
						   "FROM FileMaker_Fields";
			// Without a table, the query returns the fields of every table.
			if(table != null) {
				query += " WHERE TableName = '" + table.Replace("'", "''") + "'";
			}
			SchemaRow results = QueryInt(query, new QueryParameterCollection());
			return BuildColumnInfos(results, new ItemList3<String>(), catalog, schema, table);
		}

		protected internal override ColumnInfo CreateColumnInfo(SchemaRow resultSet, ItemList3<String> primaryKeys, String catalog, String schema, String table)
		{
			String tableColumn = resultSet.Get("TABLE_NAME", table);
			String columnBT = resultSet.Get("COLUMN_NAME");

			String dataType = resultSet.Get("DATA_TYPE");
			int eDataType = this.MapDataType(dataType);
			int size = resultSet.GetInt("COLUMN_SIZE", 2000);

			// addinfo is a flat list of alternating keys and values: SystemDataType followed by
			// the raw type name, then isSearchable followed by "true".
			ItemList3<String> addinfo = new ItemList3<String>();
			addinfo.Add("SystemDataType");
			addinfo.Add(dataType);
			addinfo.Add("isSearchable");
			addinfo.Add("true");

			// A mapped type code of 3 forces size 1, whatever size was read.
			if(eDataType == 3) {
				size = 1;
			}

			// Catalog and schema are always null here, whatever arguments were passed. readOnly is
			// fixed at true, while isReadOnly comes from the ISREADONLY value computed in the
			// query.
			return new ColumnInfo(
				position: resultSet.GetInt("ROWID"),
				catalog: null,
				schema: null,
				table: tableColumn,
				name: columnBT,
				type: eDataType,
				typeFlags: 0,
				size: size,
				displaySize: DefaultSizes.GetDisplaySize(eDataType, size),
				precision: resultSet.GetInt("NUM_PREC_RADIX"),
				caseSensitive: false,
				readOnly: true,
				writeOnly: false,
				isNullable: StringUtil.ToBoolean(resultSet.Get("IS_NULLABLE"), false),
				isReadOnly: resultSet.GetBool("ISREADONLY"),
				isKey: primaryKeys.Contains(columnBT),
				isAutoIncrement: false,
				description: null,
				defaultValue: null,
				addinfo: addinfo);
		}
		/// <summary>
		/// Builds one MetaInfo per reader field. Only the table name, alias, column name and type
		/// vary; every other constructor argument is the same constant for every column.
		/// </summary>
		protected internal override ItemList3<MetaInfo> BuildMetaInfos(System.Data.IDataReader resultSet, SqlStatement select)
		{
			int count = resultSet.FieldCount;
			ItemList3<MetaInfo> metaInfo = new ItemList3<MetaInfo>();

			for (int i = 0; i < count; i++)
			{
				int j = i;
				String tableName = null;
				String tableAlias = null;

				// A table origin is resolved only when the parsed select has exactly as many
				// columns as the reader. For example, if a one-item select list yields 5 reader
				// fields, every entry keeps a null table name and alias.
				if (select != null && select.GetColumns() != null && select.GetColumns().Size() == count)
				{
					SqlTable table = MetaDataProvider.ResolveColumnOrigin(select, i);
					if (table != null)
					{
						tableName = table.GetName();
						// The alias is set to the table name itself, not to any alias written in
						// the SQL.
						tableAlias = tableName;
					}
				}
				String columnName = resultSet.GetName(j);
				int type;
				try
				{
					type = AuthModeChecker.FromSystemType(resultSet.GetFieldType(j));
				}
				catch(Exception)
				{
					// A type that cannot be converted falls back to code 1, which ReadFieldValue
					// treats as binary, so such a column is read through the chunked byte path.
					type = 1;
				}

				metaInfo.Add(new MetaInfo(-1, "", "", tableName, tableAlias, columnName, columnName, type, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null));
			}

			return metaInfo;
		}

		public static Boolean IsFileMakerConnection(String driverName)
		{
			return !StringUtil.IsEmpty(driverName) && (StringUtil.Contains(driverName, "System.Data.Odbc:FileMaker") || StringUtil.Contains(driverName, "FileMaker"));
		}

		public override String ProviderName()
		{
			return "FileMaker";
		}
		/// <summary>
		/// For type 1, bytes are copied 4096 at a time, and dataIndex advances by each amount read
		/// until GetBytes returns 0. For example, a 10000-byte value takes reads of 4096, 4096 and
		/// 1808, then a final read of 0. Other types go straight to the base reader.
		/// </summary>
		protected internal override object ReadFieldValue(System.Data.IDataReader odbcResultSet, int ordinal, int type)
		{
			if(type == 1) {
				try {
					// Read binary data in chunks.
					System.IO.MemoryStream buffer = new System.IO.MemoryStream();
					byte[] bytebuffer = new byte[4096];
					long dataIndex = 0;
					long actualRead = 0;
					actualRead = odbcResultSet.GetBytes(ordinal, dataIndex, bytebuffer, 0, 4096);
					while (actualRead > 0)
					{
						buffer.Write(bytebuffer, 0, (int)actualRead);
						dataIndex += actualRead;
						actualRead = odbcResultSet.GetBytes(ordinal, dataIndex, bytebuffer, 0, 4096);
					}
					return buffer.ToArray();
				}
				catch(Exception) {
					// On an exception, a DB null value yields null. Otherwise the partial buffer
					// is discarded and the base reader is tried with the same type.
					if(odbcResultSet.IsDBNull(ordinal)) {
						return null;
					}
				}
			}

			return base.ReadFieldValue(odbcResultSet, ordinal, type);
		}

		protected internal override ProviderAssembly CreateProvider(String databaseProductName, String databaseProductVersion, IndexMap<String, String> additionalDialects)
		{
			return new FileMakerProviderInfo();
		}

		public override RebuildOptions GetRebuildOptions()
		{
			RebuildOptions options = base.GetRebuildOptions();
			// Parameters are written as '?', and no LIMIT or OFFSET clauses are generated for this
			// dialect.
			options.SetParaNamePattern("?");
			options.SetUseLimit(false);
			options.SetUseOffset(false);
			return options;
		}
	}

	/// <summary>
	/// Copies every row of an IResultSet into a destination table through one prepared
	/// parameterized INSERT that runs once per row.
	/// </summary>
	internal class RecordBatchInserter
	{
		internal DbCommandRunner executor;

		public RecordBatchInserter(DbCommandRunner conn)
		{
			this.executor = conn;
		}

		public ResultWrapper ExecuteInsertBatch(IResultSet src, SqlTable dst, QueryOptions options)
		{
			ResultWrapper result = new ResultWrapper();

			// The destination is prepared and created only when both checks pass. Otherwise the
			// insert runs against the table as it already stands.
			if(options.CheckFlush(1) && options.CheckBatch(1)) {
				// Create Table and configure options, only if Flush 1 is requested
				ColumnFilter.PrepareTable(executor, dst);
				ColumnFilter.CreateTable(executor, dst, src.GetMetadata(), null, null, options);
			}

			// BuildInsert names parameters @p1..@pN in metadata order, the same names the loop
			// below binds, so the two must stay in step.
			String insert = BuildInsert(dst, src.GetMetadata());
			IDataStatement statement = executor.CreateStatement(new SQLQuery(SqlParser.Parse(insert), 1));
			// The statement is prepared once and reused for every row.
			executor.PrepareQuery(statement);

			int count = 0;

			QueryParameterCollection parameters = new QueryParameterCollection();

			while(src.Next()) {
				for(int j=0; j < src.GetMetadata().Length; j++)
				{
					// j is zero-based while parameter names are one-based, so the value at j=0
					// binds to @p1.
					parameters.Add(new QueryParameter("@p" + (j+1), src.GetValue(j)));
				}
				try
				{
					// A failing row does not stop the loop. Its exception overwrites result.Error,
					// so only the last error is kept, and count still increases, making Count the
					// number of rows attempted.
					executor.ExecuteQuery(statement, parameters, 0);
				}
				catch(Exception e)
				{
					result.Error = e;
				}
				count++;
				// Clearing the parameters stops the next row from adding a second set of the same
				// names.
				parameters.Clear();
			}
			result.Count = count;
			return result;
		}

		private String BuildInsert(SqlTable table, ColumnInfo[] columns)
		{
			SqlCollection<SqlColumn> cl = new SqlCollection<SqlColumn>();
			for (int i = 0; i < columns.Length; i++)
			{
				cl.Add(new SqlGeneralColumn(columns[i].GetColumnName(), new SqlValueExpression("@p" + (i + 1))));
			}

			SqlInsertStatement insert = new SqlInsertStatement(null);
			insert.SetTable(table);
			insert.SetColumns(cl);

			return SqlBuilder.CreateBuilder().Build(insert);
		}
	}

	/// <summary>
	/// Reads Firebird column metadata from the rdb$ system tables, finds primary keys through
	/// constraint indexes and maps the type names that the query produces to type codes.
	/// </summary>
	internal class FirebirdDialect : DialectBase
	{

		public FirebirdDialect(IDataConnection impl) : base(impl)
		{
		}

		public override ColumnInfo[] GetColumns(String catalog, String schema, String table, String columnNameWildCard)
		{
			CheckAPI();

			Log(StringUtil.Format("Invoking getColumns({0}, {1}, {2})", new String[]{catalog, schema, table}), MetaDataProvider.ColumnsTraceLevel);

			// Primary keys are fetched first so CreateColumnInfo can mark isKey by comparing
			// against this list.
			ItemList3<String> primaryKeys = GetPrimaryKeyColumns(catalog, schema, table);
			TextBuilder sb = new TextBuilder();
			sb.Append("SELECT ");
            sb.Append("  null AS TABLE_CATALOG, ");
            sb.Append("  null AS TABLE_SCHEMA, ");
			sb.Append("  rfr.rdb$relation_name AS TABLE_NAME, ");
			sb.Append("  rfr.rdb$field_name AS COLUMN_NAME, ");
			sb.Append("  null AS COLUMN_DATA_TYPE, ");
			sb.Append("  fld.rdb$field_sub_type AS COLUMN_SUB_TYPE, ");
			sb.Append("  CAST(fld.rdb$field_length AS integer) AS COLUMN_SIZE, ");
			sb.Append("  CAST(fld.rdb$field_precision AS integer) AS NUMERIC_PRECISION, ");
			sb.Append("  CAST(fld.rdb$field_scale AS integer) AS NUMERIC_SCALE, ");
			sb.Append("  CAST(fld.rdb$character_length AS integer) AS CHARACTER_MAX_LENGTH, ");
			sb.Append("  CAST(fld.rdb$field_length AS integer) AS CHARACTER_OCTET_LENGTH, ");
			sb.Append("  rfr.rdb$field_position AS ORDINAL_POSITION, ");
            sb.Append("  null AS DOMAIN_CATALOG, ");
            sb.Append("  null AS DOMAIN_SCHEMA, ");
			sb.Append("  rfr.rdb$field_source AS DOMAIN_NAME, ");
			sb.Append("  null AS SYSTEM_DATA_TYPE, ");
			sb.Append("  rfr.rdb$default_source AS COLUMN_DEFAULT, ");
			sb.Append("  fld.rdb$computed_source AS COMPUTED_SOURCE, ");
			sb.Append("  fld.rdb$dimensions AS COLUMN_ARRAY, ");
			sb.Append("  coalesce(fld.rdb$null_flag, rfr.rdb$null_flag) AS COLUMN_NULLABLE, ");
			sb.Append("  0 AS IS_READONLY, ");
			// The CASE turns the numeric field type and subtype into the name text that
			// MapDataType reads. An unlisted code yields 'RDB$FIELD_TYPE: n?', which MapDataType
			// sends to its final default.
			sb.Append("  CASE fld.RDB$FIELD_TYPE ");
			sb.Append("    WHEN 7 THEN ");
			sb.Append("      CASE fld.RDB$FIELD_SUB_TYPE ");
			sb.Append("        WHEN 0 THEN 'SMALLINT' ");
			sb.Append("        WHEN 1 THEN 'NUMERIC' ");
			sb.Append("        WHEN 2 THEN 'DECIMAL' ");
			sb.Append("      END ");
			sb.Append("    WHEN 8 THEN ");
			sb.Append("      CASE fld.RDB$FIELD_SUB_TYPE ");
			sb.Append("        WHEN 0 THEN 'INTEGER' ");
			sb.Append("        WHEN 1 THEN 'NUMERIC' ");
			sb.Append("        WHEN 2 THEN 'DECIMAL' ");
			sb.Append("      END ");
			sb.Append("    WHEN 9 THEN 'QUAD' ");
			sb.Append("    WHEN 10 THEN 'FLOAT' ");
			sb.Append("    WHEN 12 THEN 'DATE' ");
			sb.Append("    WHEN 13 THEN 'TIME' ");
			sb.Append("    WHEN 14 THEN 'CHAR' ");
			sb.Append("    WHEN 16 THEN ");
			sb.Append("      CASE fld.RDB$FIELD_SUB_TYPE ");
			sb.Append("        WHEN 0 THEN 'BIGINT' ");
			sb.Append("        WHEN 1 THEN 'NUMERIC' ");
			sb.Append("        WHEN 2 THEN 'DECIMAL' ");
			sb.Append("      END ");
			sb.Append("    WHEN 27 THEN 'DOUBLE' ");
			sb.Append("    WHEN 35 THEN 'TIMESTAMP' ");
			sb.Append("    WHEN 37 THEN 'VARCHAR' ");
			sb.Append("    WHEN 40 THEN 'CSTRING' ");
			sb.Append("    WHEN 45 THEN 'BLOB_ID' ");
			sb.Append("    WHEN 261 THEN 'BLOB SUB_TYPE ' || fld.RDB$FIELD_SUB_TYPE ");
			sb.Append("    ELSE 'RDB$FIELD_TYPE: ' || fld.RDB$FIELD_TYPE || '?' ");
			sb.Append("  END FIELD_TYPE, ");
			sb.Append("  null AS CHARACTER_SET_CATALOG, ");
			sb.Append("  null AS CHARACTER_SET_SCHEMA, ");
			sb.Append("  cs.rdb$character_set_name AS CHARACTER_SET_NAME, ");
			sb.Append("  null AS COLLATION_CATALOG, ");
			sb.Append("  null AS COLLATION_SCHEMA, ");
			sb.Append("  coll.rdb$collation_name AS COLLATION_NAME, ");
			sb.Append("  rfr.rdb$description AS DESCRIPTION, ");
			sb.Append("  rfr.rdb$identity_type AS IDENTITY_TYPE ");
			sb.Append("FROM rdb$relation_fields rfr ");
			sb.Append("  LEFT JOIN rdb$fields fld ON rfr.rdb$field_source = fld.rdb$field_name ");
			sb.Append("  LEFT JOIN rdb$character_sets cs ON cs.rdb$character_set_id = fld.rdb$character_set_id ");
			sb.Append("  LEFT JOIN rdb$collations coll ON (coll.rdb$collation_id = fld.rdb$collation_id AND coll.rdb$character_set_id = fld.rdb$character_set_id) ");
			sb.Append("  LEFT JOIN rdb$types rt ON (rt.RDB$TYPE  = fld.rdb$field_type) ");
			// The table name is quoted the same way as in the SQLite dialect.
			sb.Append("WHERE rt.rdb$field_name = 'RDB$FIELD_TYPE                 ' AND rfr.rdb$relation_name = '").Append(table == null ? null : table.Replace("'", "''")).Append("'");

			SchemaRow results = QueryInt(sb.ToString(), null);

			return BuildColumnInfos(results, primaryKeys, catalog, schema, table);
		}

		internal override ItemList3<String> GetPrimaryKeyColumns(String catalog, String schema, String table)
		{
			StringBuilder sb = new StringBuilder();
			ItemList3<String> primaryKeys = new ItemList3<String>();

			sb.Append("SELECT sg.rdb$field_name AS field_name FROM rdb$indices ix ");
			sb.Append("LEFT JOIN rdb$index_segments sg ON ix.rdb$index_name = sg.rdb$index_name ");
			sb.Append("LEFT JOIN rdb$relation_constraints rc ON rc.rdb$index_name = ix.rdb$index_name ");
			// Primary key columns are found through indexes whose constraint type is PRIMARY KEY
			// for this relation.
			sb.Append("WHERE rc.rdb$constraint_type = 'PRIMARY KEY' AND rc.rdb$relation_name = '").Append(table == null ? null : table.Replace("'", "''")).Append("'");


			SchemaRow s = QueryInt(sb.ToString(), null);

			while (s.MoveNext())
			{
				// Key names go through the same backquote helper applied to COLUMN_NAME in
				// CreateColumnInfo, so the Contains test compares like with like. Changing one
				// side alone would stop key detection.
				primaryKeys.Add(StringUtil.ConvertToBackquotedIdentifier(s.Get("FIELD_NAME")));
			}

			return primaryKeys;
		}

		protected internal override ColumnInfo CreateColumnInfo(SchemaRow resultSet, ItemList3<String> primaryKeys, String catalog, String schema, String table)
		{
			String catalogBT = StringUtil.ConvertToBackquotedIdentifier(resultSet.Get("TABLE_CATALOG", catalog));
			String schemaBT = StringUtil.ConvertToBackquotedIdentifier(resultSet.Get("TABLE_SCHEMA", schema));
			String tableBT = StringUtil.ConvertToBackquotedIdentifier(resultSet.Get("TABLE_NAME", table));
			String columnBT = StringUtil.ConvertToBackquotedIdentifier(resultSet.Get("COLUMN_NAME"));

			String dataType = StringUtil.ConvertToBackquotedIdentifier(resultSet.Get("FIELD_TYPE"));
			int eDataType = this.MapDataType(dataType);

			// Only an IDENTITY_TYPE of exactly 1 sets isAutoIncrement.
			bool autoKey = resultSet.GetInt("IDENTITY_TYPE") == 1;

			int size = resultSet.GetInt("COLUMN_SIZE", 2000);
			String isSearchable = "true";

			ItemList3<String> addinfo = new ItemList3<String>();
			addinfo.Add("SystemDataType");
			addinfo.Add(dataType);
			addinfo.Add("isSearchable");
			addinfo.Add(isSearchable);

			if(eDataType == 3)
			{
				size = 1;
			}

			// A column counts as nullable unless the coalesced null flag from the field or its
			// domain reads as 1.
			return new ColumnInfo(
				position: resultSet.GetInt("ORDINAL_POSITION"),
				catalog: catalogBT,
				schema: schemaBT,
				table: tableBT,
				name: columnBT,
				type: eDataType,
				typeFlags: 0,
				size: size,
				displaySize: resultSet.GetInt("NUMERIC_PRECISION", 0),
				precision: resultSet.GetInt("NUMERIC_SCALE", 0),
				caseSensitive: false,
				readOnly: true,
				writeOnly: false,
				isNullable: resultSet.GetInt("COLUMN_NULLABLE") != 1,
				isReadOnly: resultSet.GetInt("IS_READONLY") == 1,
				isKey: primaryKeys.Contains(columnBT),
				isAutoIncrement: autoKey,
				description: StringUtil.ConvertToBackquotedIdentifier(resultSet.Get("DESCRIPTION")),
				defaultValue: null,
				addinfo: addinfo);
		}

		public override String ProviderName()
		{
			return "FireBird";
		}

		protected internal override ProviderAssembly CreateProvider(String databaseProductName, String databaseProductVersion, IndexMap<String, String> additionalDialects)
		{
			return new FirebirdProviderInfo();
		}

		/// <summary>
		/// Checks run in order and the first match wins, some by prefix and some by
		/// case-insensitive equality. For example, 'NUMERIC' gives 21 and 'BLOB SUB_TYPE 1' gives
		/// 1. 'VARCHAR', 'CHAR', 'CSTRING' and anything unmatched, such as 'QUAD', all give 16.
		/// </summary>
		protected internal override int MapDataType(String sqlTypeName)
		{
			if(StringUtil.StartsWith(sqlTypeName, "SMALLINT", true)) {
				return 10;
			}
			if (StringUtil.EqualsIgnoreCase("INTEGER", sqlTypeName))  {
				return 11;
			}
			if (StringUtil.EqualsIgnoreCase("BIGINT", sqlTypeName)){
				return 12;
			}
			if (StringUtil.StartsWith(sqlTypeName, "NUMERIC", true)) {
				return 21;
			}
			if (StringUtil.EqualsIgnoreCase("DECIMAL", sqlTypeName)) {
				return 7;
			}
			if (StringUtil.EqualsIgnoreCase("FLOAT", sqlTypeName)) {
				return 15;
			}
			if (StringUtil.EqualsIgnoreCase("DOUBLE", sqlTypeName)) {
				return 8;
			}
			if (StringUtil.EqualsIgnoreCase("DATE", sqlTypeName)) {
				return 5;
			}
			if (StringUtil.EqualsIgnoreCase("TIME", sqlTypeName)) {
				return 17;
			}
			if (StringUtil.EqualsIgnoreCase("TIMESTAMP", sqlTypeName)) {
				return 6;
			}
			if (StringUtil.StartsWith(sqlTypeName, "VARCHAR", true)) {
				return 16;
			}
			if (StringUtil.StartsWith(sqlTypeName, "CHAR", true)) {
				return 16;
			}
			if (StringUtil.StartsWith(sqlTypeName, "CSTRING", true)) {
				return 16;
			}
			if (StringUtil.EqualsIgnoreCase("BLOB_ID", sqlTypeName)) {
				return 1;
			}
			if (StringUtil.StartsWith(sqlTypeName, "BLOB SUB_TYPE ", true)) {
				return 1;
			}
			return 16;
		}

		public static Boolean IsFirebirdConnection(String driverName)
		{
			// Only driver names containing the ODBC FireBird string match.
			return !StringUtil.IsEmpty(driverName) && StringUtil.Contains(driverName, "System.Data.Odbc:FireBird");
		}
	}

	/// <summary>
	/// Handles schema transform events by removing every column whose name starts with one of the
	/// configured prefixes.
	/// </summary>
	internal class ColumnFilterEvents : ITransformEvents
	{
		/// <summary>
		/// Null means no filtering is done.
		/// </summary>
		private String[] IgnorableFieldNames;

		public ColumnFilterEvents()
		{
			this.IgnorableFieldNames = null;
		}

		public void SetExcludedPrefixes(String[] ignorableFieldNames)
		{
			this.IgnorableFieldNames = ignorableFieldNames;
		}

		public void FireTransformSchema(TransformEventArgs e)
		{
			// With no prefixes set, TransformedColumns is left untouched.
			if (IgnorableFieldNames == null) return;

			ItemList3<ColumnInfo> columns = new ItemList3<ColumnInfo>();
			String[] fieldnames = IgnorableFieldNames;
			foreach (ColumnInfo column in e.Columns)
			{
				bool ignore = false;
				foreach (String fieldname in fieldnames)
				{
					// String.StartsWith(string) is case-sensitive, so the prefix "tmp_" drops
					// "tmp_id" but keeps "TMP_ID".
					if (column.GetColumnName().StartsWith(fieldname))
					{
						ignore = true;
						break;
					}
				}
				if (!ignore)
				{
					columns.Add(column);
				}
			}

			// Even when nothing is dropped, TransformedColumns is set to a new array holding every
			// column.
			e.TransformedColumns = columns.ToArray(typeof(ColumnInfo));
		}
	}

	internal class DefaultOptions
	{
	}

	/// <summary>
	/// Decodes a binary JSON buffer into JSON text. Scalars are read here, and containers are
	/// checked here and then wrapped in JsonNode together with the reader.
	/// </summary>
	internal class JsonbDecoder
	{
		public static String SourceText;
		/// <summary>
		/// ContainerStack holds container base positions. ParseObject reads the entry at StackIndex
		/// to know where to rewind.
		/// </summary>
		public static ItemList3<int> ContainerStack = new ItemList3<int>();
		public static int StackIndex = 0;

		public static String ToJson(byte[] bson, int index, int length, String target)
		{
			ByteReader bib = new ByteReader(bson, index, length);

			// preserve global info
			StackIndex = 0;
			SourceText = target;
			ContainerStack.Clear();

			byte type = bib.ReadByte();
			// The position just after the type byte is stored as the base of the top-level value.
			ContainerStack.Add(bib.GetPosition());

			// the type byte has been read
			length -= 1;

			JsonWriter val = new JsonWriter(ReadValue(type, bib, length), target);

			TextBuilder sb = new TextBuilder();
			JsonWriter.AppendTo(sb, val);
			return sb.ToString();
		}

		protected internal static JsonNode ReadValue(byte type, ByteReader bib, int length)
		{
			JsonNode val = null;
			switch(type)
			{
				// Codes 0 to 3 are containers: even codes use narrow offsets and odd codes wide
				// ones. Every other code is read as a scalar.
				case 0:
					// object
					val = ParseObject(JsonbType.Object, bib, length, false);
					break;
				case 1:
					// object with wide offsets
					val = ParseObject(JsonbType.Object, bib, length, true);
					break;
				case 2:
					// array
					val = ParseObject(JsonbType.Array, bib, length, false);
					break;
				case 3:
					// array with wide offsets
					val = ParseObject(JsonbType.Array, bib, length, true);
					break;
				default:
					val = ReadScalar(type, bib, length);
					break;
			}
			return val;
		}

		protected internal static JsonNode ReadScalar(byte type, ByteReader bib, int length)
		{
			switch(type)
			{
				case 0x04:	// literal
					if (length < 1)
					{
						throw new Exception("JSON wrapper: Invalid JSONB literal length.");
					}
					byte b = bib.ReadByte();
					switch(b)
					{
						// Literal bytes 0, 1 and 2 map to null, true and false; any other byte
						// throws.
						case 0x00:
							return new JsonNode(JsonbType.Null);
						case 0x01:
							return new JsonNode(JsonbType.True);
						case 0x02:
							return new JsonNode(JsonbType.False);
						default:
							throw new Exception("JSON wrapper: Invalid JSONB literal value.");
					}
				case 0x05:	// Int16
					// Each numeric case checks that enough bytes remain for its width before
					// reading.
					if (length < 2)
					{
						throw new Exception("JSON wrapper: Invalid JSONB int16 length.");
					}
					return new JsonNode(JsonbType.Integer, bib.ReadInt16());
				case 0x07:	// Int32
					if (length < 4)
					{
						throw new Exception("JSON wrapper: Invalid JSONB int32 length.");
					}
					return new JsonNode(JsonbType.Integer, bib.ReadInt32());
				case 0x09:	// Int64
					if (length < 8)
					{
						throw new Exception("JSON wrapper: Invalid JSONB int64 length.");
					}
					return new JsonNode(JsonbType.Integer, bib.ReadInt64());
				case 0x06:	// UInt16
					if (length < 2)
					{
						throw new Exception("JSON wrapper: Invalid JSONB uint16 length.");
					}
					// The unsigned cases read with the same ReadInt16, ReadInt32 and ReadInt64
					// calls as the signed ones; only the node kind differs.
					return new JsonNode(JsonbType.UInteger, bib.ReadInt16());
				case 0x08:	// UInt32
					if (length < 4)
					{
						throw new Exception("JSON wrapper: Invalid JSONB uint32 length.");
					}
					return new JsonNode(JsonbType.UInteger, bib.ReadInt32());
				case 0x0a:	// UInt64
					if (length < 8)
					{
						throw new Exception("JSON wrapper: Invalid JSONB uint64 length.");
					}
					return new JsonNode(JsonbType.UInteger, bib.ReadInt64());
				case 0x0b:	// double
					if (length < 8)
					{
						throw new Exception("JSON wrapper: Invalid JSONB double length.");
					}
					return new JsonNode(BinaryReaderBase.GetDoubleDefault(bib.ReadBytes(8)));
				case 0x0c:	// string
					int[] tmpOut = new int[1];
					byte[] outn = new byte[1];
					// A string is a variable-length byte count followed by that many bytes. For
					// example, with length 5 and a one-byte prefix of 3, the check needs 1+3=4 ≤ 5
					// and passes.
					ReadJsonbUint32(bib, length, tmpOut, outn);
					if (length < outn[0] + tmpOut[0])
					{
						throw new Exception("JSON wrapper: Invalid JSONB string length.");
					}
					return new JsonNode(bib, tmpOut[0]);
				case 0x0f:	// opaque
					if (length < 1)
					{
						throw new Exception("JSON wrapper: Invalid JSONB opaque length.");
					}
					// An opaque value has one type byte, then a variable-length count, then its
					// data; the extra 1 in the checks counts the type byte.
					byte tmpOut2 = bib.ReadByte();
					int[] tmpOut3 = new int[1];
					byte[] outn2 = new byte[1];
					ReadJsonbUint32(bib, length - 1, tmpOut3, outn2);
					if (length < 1 + outn2[0] + tmpOut3[0])
					{
						throw new Exception("JSON wrapper: Invalid JSONB opaque length.");
					}
					return new JsonNode(tmpOut2, bib, tmpOut3[0]);
				default:
					throw new Exception("JSON wrapper: Invalid JSONB scalar type.");
			}
		}

		protected internal static int GetOffsetWidth(bool is64)
		{
			// The offset width selected by is64 is used for the count and payload fields read in
			// ParseObject.
			return is64 ? 4 : 2;
		}

		protected internal static int ReadOffset(ByteReader bib, bool is64)
		{
			return is64 ? bib.ReadInt32() : bib.ReadInt16();
		}

		protected internal static int GetKeyEntryWidth(bool is64)
		{
			// Key and value entry widths only feed the minimum-size check in ParseObject.
			return is64 ? 6 : 4;
		}

		protected internal static int GetValueEntryWidth(bool is64)
		{
			return is64 ? 5 : 3;
		}

		private static JsonNode ParseObject(JsonbType type, ByteReader bib, int length, bool is64)
		{
			int Size_of = GetOffsetWidth(is64);
			// The header holds two offsets, count and payload, so anything shorter than two offset
			// widths is rejected.
			if(length < (2 * Size_of))
			{
				throw new Exception("JSON wrapper: Invalid JSON array or object length.");
			}
			int parent = ContainerStack.GetAt(StackIndex);
			int count = ReadOffset(bib, is64);
			int payload = ReadOffset(bib, is64);


			// After the header is read, the reader rewinds to the container base, so JsonNode
			// starts reading from the header.
			bib.SetPosition(parent);

			// The payload size must fit inside the bytes remaining.
			if (payload > length)
			{
				throw new Exception("JSON wrapper: Invalid JSON array or object length.");
			}

			// The header plus all entry tables must fit in the payload. For example, a narrow
			// object with count 3 needs 4 + 3*4 + 3*3 = 25, so a payload under 25 throws.
			int checkSpace = (2 * Size_of);
			if(type == JsonbType.Object) {
				checkSpace += (count * GetKeyEntryWidth(is64));
			}
			checkSpace += (count * GetValueEntryWidth(is64));

			if(checkSpace > payload)
			{
				throw new Exception("JSON wrapper: Invalid JSON array or object length.");
			}
			return new JsonNode(type, bib, payload, count, is64);
		}

		/// <summary>
		/// Reads a little-endian base-128 number: the low 7 bits of each byte, least significant
		/// first, ending at the first byte whose high bit is clear. For example, 0x96 0x01 gives 22
		/// + (1&lt;&lt;7) = 150 with 2 bytes read. If no such byte appears within length bytes, it
		/// throws.
		/// </summary>
		private static void ReadJsonbUint32(ByteReader bib, int length, int[] output, byte[] bytesRead)
		{
			int tnLen = length;
			Int32 n = 0;

			for (int i = 0; i < tnLen; i++)
			{
				byte tnByte = bib.ReadByte();
				n |= (tnByte & 0x7F) << (7 * i);
				if ((tnByte & 0x80) == 0)
				{
					bytesRead[0] = (byte)(i + 1);
					output[0] = n;
					return;
				}

			}

			throw new Exception("JSON wrapper: Invalid variable length encoding.");
		}
	}
}
