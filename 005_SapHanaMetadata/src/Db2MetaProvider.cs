/*
 * Reads and writes DB2 metadata, with a second path for AS400 servers. Catalogs, schemas, tables,
 * keys and procedure rows come from the connection's GetSchema collections. On non-AS400 servers,
 * columns come from a parameterised SYSCAT.COLUMNS query, and type names and provider type codes
 * are turned into the internal numeric type codes. catalogName and isAs400 are shared state filled
 * in InitializeConnection, so the metadata and dialect calls rely on the connection having been
 * set up first. The class also builds the connection string, emits DB2-specific SQL for rename,
 * merge, create-like and drop, and rewrites INDEXOF into LOCATE.
 */
using System;
using System.Data;
using EvdeFen.Sql;
namespace SapHana.Metadata {
    internal partial class Db2MetaProvider : MetaDataProvider {
        /// <summary>
        /// Static, so one cached value is shared by every instance; GetBlobNull fills it lazily by
        /// reflection the first time a null binary value is converted.
        /// </summary>
        private static object blobNull = null;
        /// <summary>
        /// Set from aoz.Database in InitializeConnection and stamped into every catalog, column,
        /// foreign key and primary key info, whatever the rows say; stays null until
        /// InitializeConnection has run with aom true.
        /// </summary>
        private string catalogName = null;
        /// <summary>
        /// Set by the constructor or by DetectAs400; when true, GetColumns and ReadColumnInfo defer
        /// to the base class, the dialect name becomes AS400, and MergeTable is allowed without the
        /// D() check.
        /// </summary>
        private bool isAs400 = false;
        /// <summary>
        /// Starts with isAs400 false; DetectAs400 can still switch it on once the connection is
        /// initialised.
        /// </summary>
        public Db2MetaProvider(EvdeFen.Sql.IDataConnection connection) : this(connection, false) {
        }
        public Db2MetaProvider(EvdeFen.Sql.IDataConnection connection, bool as400) : base(connection) {
            isAs400 = as400;
        }
        /// <summary>
        /// Starts from the base options and overwrites only the two identifier-case flags, each
        /// read through R with false passed to StringUtil.St as the fallback.
        /// </summary>
        public override EvdeFen.Sql.RebuildOptions GetRebuildOptions() {
            EvdeFen.Sql.RebuildOptions options = base.GetRebuildOptions();
            options.SetStoresLowercaseIdentifiers(StringUtil.St(R("storeslowercaseidentifiers"), false));
            options.SetStoresUpperCaseIdentifiers(StringUtil.St(R("storesuppercaseidentifiers"), false));
            return options;
        }
        /// <summary>
        /// anw is built on the first call only and the same object is returned afterwards, so the P
        /// and a settings made here persist for the life of the provider.
        /// </summary>
        public override ProviderOptions GetConnectionOptions() {
            if (anw == null) {
                anw = base.GetConnectionOptions();
                anw.P = new string[]{"database", "server"};
                anw.a = true;
            }
            return anw;
        }
        public override string GetProviderName() {
            return "DB2DataAccess";
        }
        /// <summary>
        /// Always reports exactly one catalog, named after the connected database; before
        /// InitializeConnection has set catalogName that name is null.
        /// </summary>
        public override EvdeFen.Sql.CatalogInfo[] GetCatalogs() {
            Tj();
            u("Invoking getCatalogs()", MetaDataProvider.anm);
            u("Single Catalog:" + catalogName, MetaDataProvider.anm);
            return new EvdeFen.Sql.CatalogInfo[]{new EvdeFen.Sql.CatalogInfo(catalogName, null)};
        }
        /// <summary>
        /// The schema argument works only as a gate against the catalog name, not as a row filter.
        /// With catalog SAMPLE, GetSchemas("SAMPLE") or GetSchemas(null) returns every schema row,
        /// while GetSchemas("OTHER") returns an empty array. When upper-case identifiers are
        /// stored, the argument is passed through StringUtil.aYo before the comparison.
        /// </summary>
        public override EvdeFen.Sql.SchemaInfo[] GetSchemas(string schema) {
            Tj();
            schema = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(schema) : schema;
            u(StringUtil.Hx("Invoking getSchemas({0})", new string[]{schema}), MetaDataProvider.anm);
            if (schema != null && !StringUtil.SD(schema, catalogName)) {
                return new EvdeFen.Sql.SchemaInfo[0];
            }
            // Each row contributes its TABLE_SCHEMA value; the catalog of every result is
            // catalogName rather than anything read from the row.
            DataTable schemaTable = aoz.GetSchema("Schemas");
            EvdeFen.Sql.SchemaInfo[] schemas = new EvdeFen.Sql.SchemaInfo[schemaTable.Rows.Count];
            for (int i = 0; i < schemaTable.Rows.Count; i++) {
                var row = schemaTable.Rows[i];
                schemas[i] = new EvdeFen.Sql.SchemaInfo(catalogName, row["TABLE_SCHEMA"] as string, null);
                u(StringUtil.Hx("SchemaInfo Catalog:{0}, Schema:{1}", new string[]{schemas[i].GetCatalogName(), schemas[i].GetSchemaName()}), MetaDataProvider.anm);
            }
            u("Success getSchemas. SchemaCount:" + schemas.Length, MetaDataProvider.anm);
            return schemas;
        }
        /// <summary>
        /// Only the table name goes through QuoteIfMixedCase before being used as the third
        /// PrimaryKeys restriction; catalog and schema are passed as given.
        /// </summary>
        internal override ItemList3<string> ReadPrimaryKeyNames(string catalog, string schema, string table) {
            return this.W(new SchemaRow(aoz.GetSchema("PrimaryKeys", new string[]{catalog, schema, QuoteIfMixedCase(table)})), catalog, schema, table);
        }
        /// <summary>
        /// The restriction order is catalog, schema, table name and type; the table-name slot is
        /// null so every name matches, and the flag picks TABLE or VIEW, so one call returns only
        /// one of the two kinds.
        /// </summary>
        protected internal override EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema, bool tables) {
            SchemaRow rows = new SchemaRow(aoz.GetSchema("Tables", new string[]{catalog, schema, null, tables ? "TABLE" : "VIEW"}));
            return B(rows, catalog, schema, tables);
        }
        /// <summary>
        /// Names are normalised with aYo when upper-case identifiers are stored. AS400 connections
        /// then go to the base implementation with each name passed through hh, while other servers
        /// query SYSCAT.COLUMNS directly and read each row with ReadColumnInfo.
        /// </summary>
        public override EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table, string column) {
            Tj();
            catalog = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(catalog) : catalog;
            schema = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(schema) : schema;
            table = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(table) : table;
            if (isAs400) {
                return base.GetColumns(hh(catalog), hh(schema), hh(table), hh(column));
            }
            u(StringUtil.Hx("Invoking getColumns({0}, {1}, {2})", new string[]{catalog, schema, table}), MetaDataProvider.anl);
            QueryParameterCollection parameters = new QueryParameterCollection();
            // TABSCHEMA is renamed TABLE_SCHEMA in the select list; the remaining columns keep
            // their catalog names.
            TextBuilder sql = new TextBuilder("SELECT TABSCHEMA AS ").acM("TABLE_SCHEMA");
            sql.acM(", TABNAME, COLNAME, TYPENAME, KEYSEQ, LENGTH, COLNO, SCALE, NULLS, IDENTITY FROM SYSCAT.COLUMNS WHERE ");
            // The schema condition is added only when StringUtil.aYV(schema) is false; otherwise
            // only the table name filters, and a table name present in several schemas returns the
            // columns of all of them.
            if (!StringUtil.aYV(schema)) {
                parameters.Add(new QueryParameter("TABLE_SCHEMA", schema));
                sql.acM("TABSCHEMA=").acM("@TABLE_SCHEMA").acM(" AND ");
            }
            // The table condition is always added, so with schema HR and table EMP the text is
            // "...WHERE TABSCHEMA=@TABLE_SCHEMA AND TABNAME=@TABLE_NAME ORDER BY COLNO". The
            // column argument is not applied on this path, so every column comes back, in COLNO
            // order.
            parameters.Add(new QueryParameter("TABLE_NAME", table));
            sql.acM("TABNAME=").acM("@TABLE_NAME").acM(" ORDER BY COLNO");
            SchemaRow rows = v(sql.ToString(), parameters);
            return e(rows, null, catalog, schema, table);
        }
        /// <summary>
        /// With direction 1 the names fill the last three ForeignKeys restriction slots; any other
        /// value fills the first three. The unused three slots stay null, so they do not narrow the
        /// result.
        /// </summary>
        public override EvdeFen.Sql.ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int direction) {
            Tj();
            catalog = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(catalog) : catalog;
            schema = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(schema) : schema;
            table = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(table) : table;
            u(StringUtil.Hx("Invoking getForeignKeys({0}, {1}, {2}, {3})", new string[]{catalog, schema, table, string.Concat(direction)}), MetaDataProvider.anm);
            SchemaRow rows;
            if (direction == 1) {
                rows = new SchemaRow(aoz.GetSchema("ForeignKeys", new string[]{null, null, null, catalog, schema, table}));
            } else {
                rows = new SchemaRow(aoz.GetSchema("ForeignKeys", new string[]{catalog, schema, table, null, null, null}));
            }
            return C(rows, schema, table);
        }
        /// <summary>
        /// Uses the same upper-case normalisation as GetColumns, then reads the PrimaryKeys
        /// collection with the unquoted table name, unlike ReadPrimaryKeyNames.
        /// </summary>
        public override EvdeFen.Sql.PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table) {
            catalog = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(catalog) : catalog;
            schema = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(schema) : schema;
            table = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(table) : table;
            u(StringUtil.Hx("Invoking getPrimaryKeys({0}, {1}, {2})", new string[]{catalog, schema, table}), MetaDataProvider.anm);
            SchemaRow rows = new SchemaRow(aoz.GetSchema("PrimaryKeys", new string[]{catalog, schema, table}));
            return this.F(rows, schema, table);
        }
        /// <summary>
        /// When t() returns another provider, generation is handed to it entirely. Otherwise a
        /// table rename is emitted directly as DB2 RENAME TABLE text, and everything else goes
        /// through the Db2Dialect builder configured with aow.
        /// </summary>
        public override string GenerateSql(EvdeFen.Sql.SqlStatement statement) {
            MetaDataProvider inner = t();
            if (inner != null) {
                return inner.GenerateSql(statement);
            }
            if (statement != null && statement is EvdeFen.Sql.SqlAlterTableStatement && ((EvdeFen.Sql.SqlAlterTableStatement)statement).GetAlterTableAction() is EvdeFen.Sql.ReNameTableAction) {
                EvdeFen.Sql.ReNameTableAction rename = (EvdeFen.Sql.ReNameTableAction)((EvdeFen.Sql.SqlAlterTableStatement)statement).GetAlterTableAction();
                return StringUtil.Hx("RENAME TABLE {0} TO {1}", new string[]{lj(((EvdeFen.Sql.SqlAlterTableStatement)statement).GetTable()), lj(rename.GetNameToTable())});
            }
            // The parser wraps the statement so that aoa, when present, can modify it before the
            // builder runs.
            EvdeFen.Sql.SqlParser parser = new EvdeFen.Sql.SqlParser(statement);
            if (aoa != null) {
                aoa.Modify(parser);
            }
            EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder(new Db2Dialect(aow));
            builder.SetBuildOptions(aow);
            return builder.Build(statement);
        }
        /// <summary>
        /// aql is cleared on the object returned by options.J() rather than on options itself, and
        /// that object is what the base class receives.
        /// </summary>
        public override ResultWrapper WrapResultSet(EvdeFen.Sql.IResultSet resultSet, EvdeFen.Sql.SqlTable table, QueryOptions options) {
            QueryOptions copy = options.J();
            copy.aql = false;
            return base.WrapResultSet(resultSet, table, copy);
        }
        /// <summary>
        /// The table's existence is probed through GetColumns. An exception or an empty or null
        /// column list counts as missing, in which case nothing is executed and no error is raised.
        /// </summary>
        public override void DropTableIfExists(EvdeFen.Sql.SqlTable table, bool ignoreMissing) {
            bool exists = false;
            try {
                EvdeFen.Sql.ColumnInfo[] columns = GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName(), null);
                if (columns != null && columns.Length != 0) {
                    exists = true;
                }
            } catch (Exception) {
            }
            if (exists) {
                // The DROP statement is built with the default builder rather than the DB2
                // dialect, then parsed again into an SQLQuery for execution.
                EvdeFen.Sql.SqlDropStatement drop = new EvdeFen.Sql.SqlDropStatement(null);
                drop.SetTable(table);
                EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
                builder.SetStatement(drop);
                EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(EvdeFen.Sql.SqlParser.Parse(builder.Build()));
                EvdeFen.Sql.IDataStatement dataStatement = null;
                EvdeFen.Sql.IResultSet resultSet = null;
                try {
                    dataStatement = CreateStatement(query);
                    resultSet = ExecuteQuery(dataStatement, new EvdeFen.Sql.QueryParameterCollection());
                } finally {
                    if (resultSet != null) {
                        try {
                            resultSet.Close();
                        } catch (Exception) {
                        }
                    }
                    if (dataStatement != null) {
                        try {
                            dataStatement.Close();
                        } catch (Exception) {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Merging needs an AS400 connection or a true D(); otherwise a MetaException naming the
        /// dialect is thrown. Column positions come from GetColumns order, and a column whose
        /// ColumnFilter.t check passes becomes a match key. For example, columns ID, NAME and AGE
        /// with only ID accepted give keys [0].
        /// </summary>
        public override void MergeTable(EvdeFen.Sql.SqlTable source, EvdeFen.Sql.SqlTable target, QueryOptions options) {
            if (!isAs400 && !D()) {
                throw new MetaException(MessageFormatter2.O("The merge operation is not supported in {0} data base.", new object[]{GetDialectName()}));
            }
            string targetName = A(target.GetName());
            EvdeFen.Sql.SqlTable targetTable = EvdeFen.Sql.SqlTable.CreateBuilder(A(target.GetCatalog()), A(target.GetSchema()), targetName).Build();
            EvdeFen.Sql.ColumnInfo[] columns = GetColumns(targetTable.GetCatalog(), targetTable.GetSchema(), targetTable.GetName(), null);
            ItemList3<string> columnNames = new ItemList3<string>();
            ItemList3<int> keyIndexes = new ItemList3<int>();
            for (int i = 0, count = columns.Length; i < count; i++) {
                EvdeFen.Sql.ColumnInfo column = columns[i];
                columnNames.Add(column.GetColumnName());
                if (ColumnFilter.t(column, options)) {
                    keyIndexes.Add(i);
                }
            }
            // The collected key positions are copied into a plain int array in the order they were
            // added, which is ascending column order.
            int[] keys = new int[keyIndexes.Sl()];
            for (int k = 0; k < keys.Length; k++) {
                keys[k] = keyIndexes.Mr(k);
            }
            string mergeSql = this.BuildMergeSql(lj(targetTable), lj(source), columnNames, keys);
            PK(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(mergeSql)), null);
        }
        /// <summary>
        /// Target names pass through A before use. When dropExisting is set, the old target is
        /// removed with DropTableIgnoringMissing, so a target that does not exist yet is not an
        /// error. The returned table is the rebuilt target, not the argument.
        /// </summary>
        public override EvdeFen.Sql.SqlTable CreateTableLike(EvdeFen.Sql.SqlTable source, EvdeFen.Sql.SqlTable target, bool dropExisting, QueryOptions options) {
            string targetName = A(target.GetName());
            EvdeFen.Sql.SqlTable targetTable = EvdeFen.Sql.SqlTable.CreateBuilder(A(target.GetCatalog()), A(target.GetSchema()), targetName).Build();
            string targetSql = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(lj(targetTable)) : lj(targetTable);
            string sourceSql = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(lj(source)) : lj(source);
            if (dropExisting) {
                DropTableIgnoringMissing(targetTable);
            }
            // LIKE copies the source table's column definitions, and INCLUDING IDENTITY COLUMN
            // ATTRIBUTES also carries over identity settings.
            string template = "CREATE TABLE {0} LIKE {1} INCLUDING IDENTITY COLUMN ATTRIBUTES";
            PK(new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(StringUtil.Hx(template, new string[]{targetSql, sourceSql}))), null);
            return targetTable;
        }
        /// <summary>
        /// Base initialisation runs first, so that the catalog name and the AS400 probes below have
        /// a usable connection; both are skipped when aom is false.
        /// </summary>
        protected internal override void InitializeConnection(bool open) {
            base.InitializeConnection(open);
            if (aom) {
                catalogName = aoz.Database;
                DetectAs400();
            }
        }
        /// <summary>
        /// The value depends on isAs400, which may change during InitializeConnection, so results
        /// taken before and after initialisation can differ.
        /// </summary>
        public override string GetDialectName() {
            if (!isAs400) {
                return "DB2";
            } else {
                return "AS400";
            }
        }
        /// <summary>
        /// The name, path and properties arguments are not read; the IBM.Data.DB2 assembly is
        /// always requested.
        /// </summary>
        protected internal override ProviderAssembly LoadProviderAssembly(string name, string path, IndexMap<string, string> properties) {
            return ProviderAssembly.W("IBM.Data.DB2");
        }
        /// <summary>
        /// Both flags are true, so IndexOfRewriter gets to visit both expressions and select-list
        /// columns.
        /// </summary>
        protected internal override SqlRewriter CreateRewriter() {
            return new IndexOfRewriter(this, true, true);
        }
        /// <summary>
        /// Server and port are required, and EvaluationException is thrown when either is null or
        /// empty; database, user and password are appended only when non-empty. For example, server
        /// srv, port 50000, database SAMPLE and user app give
        /// "Server=srv:50000;Database=SAMPLE;UID=app;", with no PWD part.
        /// </summary>
        protected internal override string BuildConnectionString(IndexMap<string, string> properties) {
            TextBuilder builder = new TextBuilder();
            string server = properties.i("server");
            if (server == null || server.Length <= 0) {
                throw new EvaluationException("DB2", "You must provide a server to connect.");
            }
            builder.acM("Server=").acM(server).acM(":");
            string port = properties.i("port");
            if (port == null || port.Length <= 0) {
                throw new EvaluationException("DB2", "To connect please provide a value for port.");
            }
            builder.acM(port).acM(";");
            string database = properties.i("database");
            if (database != null && database.Length > 0) {
                builder.acM("Database=").acM(database).acM(";");
            }
            string user = properties.i("user");
            if (user != null && user.Length > 0) {
                builder.acM("UID=").acM(user).acM(";");
            }
            string password = properties.i("password");
            if (password != null && password.Length > 0) {
                builder.acM("PWD=").acM(password).acM(";");
            }
            return builder.ToString();
        }
        /// <summary>
        /// AS400 rows are left to the base class. For SYSCAT.COLUMNS rows, schema and table fall
        /// back to the arguments when the row lacks them, and extra holds alternating name and
        /// value pairs: isSearchable with the jl(-99, typeName) result, then SystemDataType with
        /// the raw type name.
        /// </summary>
        protected internal override EvdeFen.Sql.ColumnInfo ReadColumnInfo(SchemaRow row, ItemList3<string> columns, string catalog, string schema, string table) {
            if (isAs400) {
                return base.ReadColumnInfo(row, columns, catalog, schema, table);
            }
            string tableSchema = row.H("tabschema", schema);
            string tableName = row.H("tabname", table);
            string columnName = row.v("colname");
            string typeName = row.v("typename");
            string searchable = jl(-99, typeName);
            ItemList3<string> extra = new ItemList3<string>();
            extra.Add("isSearchable");
            extra.Add(searchable);
            extra.Add("SystemDataType");
            extra.Add(typeName);
            int dataType = GetTypeCode(typeName);
            // A KEYSEQ above 0 marks a key column, and a missing LENGTH defaults to 2000; the
            // catalog is always catalogName.
            bool isIdentity = StringUtil.St(row.v("identity"), false);
            bool isKey = row.X("keyseq", 0) > 0;
            int length = row.X("length", 2000);
            // The ordinal comes from COLNO, the type code from GetTypeCode, and nullability from
            // the NULLS text parsed by StringUtil.St with false as the fallback.
            return new EvdeFen.Sql.ColumnInfo(row.X("COLNO"), catalogName, tableSchema, tableName, columnName, dataType, 0, length, DefaultSizes.F(dataType, length), row.X("scale"), false, true, false, StringUtil.St(row.v("nulls"), false), false, isKey, isIdentity, null, null, extra);
        }
        /// <summary>
        /// Type 3 booleans become 1 or 0 to fit the SMALLINT column that BuildTypeMappings gives
        /// that type. Non-null type 9 values are sent as strings, matching the VARCHAR(36) mapping.
        /// A null type 1 value is replaced by the DB2 blob null object. Every other case goes to
        /// the base class.
        /// </summary>
        public override object ConvertValue(object value, int dataType, int index) {
            if (dataType == 3) {
                if (value is bool) {
                    return (bool) value ? 1 : 0;
                }
            } else if (dataType == 9 && value != null) {
                return value.ToString();
            } else if (value == null) {
                if (dataType == 1 || dataType == 1 || dataType == 1) {
                    return GetBlobNull();
                }
            }
            return base.ConvertValue(value, dataType, index);
        }
        /// <summary>
        /// Type 6, which GetTypeCode assigns to TIMESTAMP, is read through Pi with any; type 1, the
        /// binary code, is read through e. All other types fall back to the base reader.
        /// </summary>
        protected internal override object ReadValue(System.Data.IDataReader reader, int index, int dataType) {
            if (dataType == 6) {
                return Pi(reader, index, any);
            } else if (dataType == 1 || dataType == 1 || dataType == 1) {
                return e(reader, index);
            }
            return base.ReadValue(reader, index, dataType);
        }
        /// <summary>
        /// The tests run in the order written and the first one that matches wins, so a name
        /// matching several tests gets the earlier code. Anything unmatched gets 16, the same code
        /// as VARCHAR. For example, "BLOB" reaches the last test and yields 1. The codes line up
        /// with the O values used in BuildTypeMappings.
        /// </summary>
        protected internal int GetTypeCode(string typeName) {
            if (StringUtil.fL(typeName, "SMALLINT")) {
                return 10;
            } else if (StringUtil.fL(typeName, "INT") || StringUtil.fL(typeName, "INTEGER")) {
                return 11;
            } else if (StringUtil.fL(typeName, "BIGINT")) {
                return 12;
            } else if (StringUtil.fL(typeName, "DECIMAL") || StringUtil.fL(typeName, "NUMERIC")) {
                return 7;
            } else if (StringUtil.fL(typeName, "DOUBLE")) {
                return 8;
            } else if (StringUtil.fL(typeName, "REAL") || StringUtil.fL(typeName, "FLOAT") || StringUtil.fL(typeName, "DECFLOAT")) {
                return 15;
            } else if (StringUtil.fL(typeName, "DATE")) {
                return 5;
            } else if (StringUtil.fL(typeName, "TIME")) {
                return 17;
            } else if (StringUtil.fL(typeName, "TIMESTAMP")) {
                return 6;
            } else if (StringUtil.fL(typeName, "CHARACTER")) {
                return 23;
            } else if (StringUtil.fL(typeName, "VARCHAR") || StringUtil.fL(typeName, "LONG VARCHAR") || StringUtil.fL(typeName, "CLOB")) {
                return 16;
            } else if (StringUtil.fL(typeName, "BLOB")) {
                return 1;
            }
            return 16;
        }
        /// <summary>
        /// Catalog and schema fall back to the arguments when the row lacks them; the procedure
        /// name and type name come only from the row.
        /// </summary>
        protected internal override EvdeFen.Sql.SpInfo ReadProcedureInfo(SchemaRow row, string catalog, string schema) {
            return new EvdeFen.Sql.SpInfo(row.H("procedure_catalog", catalog), row.H("procedure_schema", schema), row.v("procedure_name"), row.v("procedure_type_name"), null, null);
        }
        protected internal override EvdeFen.Sql.SpParameterInfo ReadProcedureParameter(SchemaRow row, string catalog, string schema, string procedure) {
            string procedureCatalog = row.H("procedure_catalog", catalog);
            string procedureSchema = row.H("procedure_schema", schema);
            string procedureName = row.H("procedure_name", procedure);
            string columnName = row.v("column_name");
            string typeName = row.v("sql_type_name");
            int dataType = this.QN(typeName);
            int size = row.X("column_size", 2000);
            int direction = row.X("column_type", 0);
            return new EvdeFen.Sql.SpParameterInfo(row.X("ordinal_position"), StringUtil.Hx("[{0}].[{1}].[{2}].[@{3}]", new string[]{procedureCatalog, procedureSchema, procedureName, columnName}), procedureCatalog, procedureSchema, procedureName, columnName, direction, dataType, size, DefaultSizes.F(dataType, size), row.X("numeric_scale"), false, false, MetaDataProvider.hY(dataType), null, null);
        }
        /// <summary>
        /// A name is wrapped in double quotes unless aYV reports it, it already starts with a
        /// quote, or it is entirely upper case. "Orders" and "orders" become "\"Orders\"" and
        /// "\"orders\"", while "ORDERS" is returned unchanged.
        /// </summary>
        private string QuoteIfMixedCase(string name) {
            if (!StringUtil.aYV(name) && !name.StartsWith("\"") && !name.ToUpper().Equals(name)) {
                name = "\"" + name + "\"";
            }
            return name;
        }
        /// <summary>
        /// The column name serves both as the MAX argument and as its alias. For example, column ID
        /// gives "SELECT MAX(ID) AS ID FROM " followed by the table text, with both parts passed
        /// through aYo when upper-case identifiers are stored.
        /// </summary>
        protected internal override string BuildMaxQuery(string column, string catalog, string schema, string table) {
            string tableSql = lj(EvdeFen.Sql.SqlTable.CreateBuilder(catalog, schema, table).Build());
            tableSql = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(tableSql) : tableSql;
            column = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(column) : column;
            return StringUtil.Hx("SELECT MAX({0}) AS {1} FROM {2}", new string[]{column, column, tableSql});
        }
        /// <summary>
        /// Builds the list of DB2 type entries in a fixed order, each pairing a declaration in G
        /// (with {0} and {1} placeholders named by b) with a numeric code in O that matches
        /// GetTypeCode. Within each x family the entries are added with rising D values. For
        /// VARCHAR these are 4000, then 1048576 for plain CLOB, then 2147483647 for CLOB({0}).
        /// </summary>
        protected internal override ValueList BuildTypeMappings() {
            ValueList mappings = new ValueList();
            TypeMapping2 varchar = new TypeMapping2();
            varchar.I = "VARCHAR";
            varchar.O = 16;
            varchar.D = 4000;
            varchar.G = "VARCHAR({0})";
            varchar.b = "length";
            varchar.x = "VARCHAR";
            varchar.H = false;
            varchar.r = true;
            varchar.u = null;
            varchar.v = null;
            mappings.Add(varchar);
            TypeMapping2 clob = new TypeMapping2();
            clob.I = "CLOB";
            clob.O = 16;
            clob.D = 1048576;
            clob.G = "CLOB";
            clob.b = null;
            clob.x = "VARCHAR";
            clob.H = true;
            clob.r = true;
            clob.u = null;
            clob.v = null;
            mappings.Add(clob);
            TypeMapping2 clobSized = new TypeMapping2();
            clobSized.I = "CLOB";
            clobSized.O = 16;
            clobSized.D = 2147483647;
            clobSized.G = "CLOB({0})";
            clobSized.b = "length";
            clobSized.x = "VARCHAR";
            clobSized.H = false;
            clobSized.r = true;
            clobSized.u = null;
            clobSized.v = null;
            mappings.Add(clobSized);
            // All three entries of the CHAR family carry O 23; only the VARCHAR and CLOB variants
            // also set k to 16, the plain CHARACTER entry does not.
            TypeMapping2 character = new TypeMapping2();
            character.D = 255;
            character.G = "CHARACTER({0})";
            character.b = "length";
            character.x = "CHAR";
            character.H = false;
            character.r = true;
            character.u = null;
            character.v = null;
            character.O = 23;
            character.I = "CHARACTER";
            mappings.Add(character);
            TypeMapping2 charVarchar = new TypeMapping2();
            charVarchar.D = 32704;
            charVarchar.k = 16;
            charVarchar.G = "VARCHAR({0})";
            charVarchar.b = "length";
            charVarchar.x = "CHAR";
            charVarchar.H = false;
            charVarchar.r = true;
            charVarchar.u = null;
            charVarchar.v = null;
            charVarchar.O = 23;
            charVarchar.I = "VARCHAR";
            mappings.Add(charVarchar);
            TypeMapping2 charClob = new TypeMapping2();
            charClob.D = 2147483647;
            charClob.k = 16;
            charClob.G = "CLOB({0})";
            charClob.b = "length";
            charClob.x = "CHAR";
            charClob.H = false;
            charClob.r = true;
            charClob.u = null;
            charClob.v = null;
            charClob.O = 23;
            charClob.I = "CLOB";
            mappings.Add(charClob);
            // BIT is declared as SMALLINT with O 3, which is why ConvertValue turns booleans of
            // type 3 into 1 or 0.
            TypeMapping2 bit = new TypeMapping2();
            bit.I = "SMALLINT";
            bit.O = 3;
            bit.D = 5;
            bit.G = "SMALLINT";
            bit.b = null;
            bit.x = "BIT";
            bit.H = true;
            bit.r = true;
            bit.u = null;
            bit.v = null;
            mappings.Add(bit);
            TypeMapping2 blob = new TypeMapping2();
            blob.I = "BLOB";
            blob.O = 1;
            blob.D = 1048576;
            blob.G = "BLOB";
            blob.b = null;
            blob.x = "BINARY";
            blob.H = true;
            blob.r = true;
            blob.u = null;
            blob.v = null;
            mappings.Add(blob);
            TypeMapping2 blobSized = new TypeMapping2();
            blobSized.I = "BLOB";
            blobSized.O = 1;
            blobSized.D = 2147483647;
            blobSized.G = "BLOB({0})";
            blobSized.b = "length";
            blobSized.x = "BINARY";
            blobSized.H = false;
            blobSized.r = true;
            blobSized.u = null;
            blobSized.v = null;
            mappings.Add(blobSized);
            // The VARBINARY family repeats the BINARY pattern with O 1: a sized VARBINARY entry
            // with D 32704, then a sized BLOB entry with D 2147483647.
            TypeMapping2 varbinary = new TypeMapping2();
            varbinary.D = 32704;
            varbinary.G = "VARBINARY({0})";
            varbinary.b = "length";
            varbinary.x = "VARBINARY";
            varbinary.H = false;
            varbinary.r = true;
            varbinary.u = null;
            varbinary.v = null;
            varbinary.O = 1;
            varbinary.I = "BINARY";
            mappings.Add(varbinary);
            TypeMapping2 varbinaryBlob = new TypeMapping2();
            varbinaryBlob.D = 2147483647;
            varbinaryBlob.G = "BLOB({0})";
            varbinaryBlob.b = "length";
            varbinaryBlob.x = "VARBINARY";
            varbinaryBlob.r = true;
            varbinaryBlob.H = false;
            varbinaryBlob.u = null;
            varbinaryBlob.v = null;
            varbinaryBlob.O = 1;
            varbinaryBlob.I = "BLOB";
            mappings.Add(varbinaryBlob);
            TypeMapping2 bigint = new TypeMapping2();
            bigint.I = "BIGINT";
            bigint.O = 12;
            bigint.D = 20;
            bigint.G = "BIGINT";
            bigint.b = null;
            bigint.x = "BIGINT";
            bigint.H = true;
            bigint.r = true;
            bigint.u = null;
            bigint.v = null;
            mappings.Add(bigint);
            TypeMapping2 integer = new TypeMapping2();
            integer.I = "INT";
            integer.O = 11;
            integer.D = 10;
            integer.G = "INT";
            integer.b = null;
            integer.x = "INTEGER";
            integer.H = true;
            integer.r = true;
            integer.u = null;
            integer.v = null;
            mappings.Add(integer);
            TypeMapping2 smallint = new TypeMapping2();
            smallint.I = "SMALLINT";
            smallint.O = 10;
            smallint.D = 5;
            smallint.G = "SMALLINT";
            smallint.b = null;
            smallint.x = "SMALLINT";
            smallint.H = true;
            smallint.r = true;
            smallint.u = null;
            smallint.v = null;
            mappings.Add(smallint);
            TypeMapping2 real = new TypeMapping2();
            real.I = "REAL";
            real.O = 15;
            real.D = 24;
            real.G = "REAL";
            real.b = null;
            real.x = "FLOAT";
            real.H = true;
            real.r = true;
            real.u = null;
            real.v = null;
            mappings.Add(real);
            TypeMapping2 doubleType = new TypeMapping2();
            doubleType.I = "DOUBLE";
            doubleType.O = 8;
            doubleType.D = 53;
            doubleType.G = "DOUBLE";
            doubleType.b = null;
            doubleType.x = "DOUBLE";
            doubleType.H = true;
            doubleType.r = true;
            doubleType.u = null;
            doubleType.v = null;
            mappings.Add(doubleType);
            // This is the only entry with two placeholders, filled from "precision, scale", and
            // the only one besides UUID with r false; u and v carry the strings "31" and "0".
            TypeMapping2 decimalType = new TypeMapping2();
            decimalType.I = "DECIMAL";
            decimalType.O = 7;
            decimalType.D = 31;
            decimalType.G = "DECIMAL({0}, {1})";
            decimalType.b = "precision, scale";
            decimalType.x = "DECIMAL";
            decimalType.H = true;
            decimalType.r = false;
            decimalType.u = "31";
            decimalType.v = "0";
            mappings.Add(decimalType);
            TypeMapping2 date = new TypeMapping2();
            date.I = "DATE";
            date.O = 5;
            date.D = 10;
            date.G = "DATE";
            date.b = null;
            date.x = "DATE";
            date.H = true;
            date.r = true;
            date.u = null;
            date.v = null;
            mappings.Add(date);
            TypeMapping2 time = new TypeMapping2();
            time.I = "TIME";
            time.O = 17;
            time.D = 8;
            time.G = "TIME";
            time.b = null;
            time.x = "TIME";
            time.H = true;
            time.r = true;
            time.u = null;
            time.v = null;
            mappings.Add(time);
            TypeMapping2 timestamp = new TypeMapping2();
            timestamp.I = "TIMESTAMP";
            timestamp.O = 6;
            timestamp.D = 32;
            timestamp.G = "TIMESTAMP";
            timestamp.b = null;
            timestamp.x = "TIMESTAMP";
            timestamp.H = true;
            timestamp.r = true;
            timestamp.u = null;
            timestamp.v = null;
            mappings.Add(timestamp);
            // UUID values use O 9 and are declared as VARCHAR with D 36; ConvertValue stringifies
            // type 9 to fit this column.
            TypeMapping2 uuid = new TypeMapping2();
            uuid.I = "VARCHAR(36)";
            uuid.O = 9;
            uuid.D = 36;
            uuid.G = "VARCHAR({0})";
            uuid.b = null;
            uuid.x = "UUID";
            uuid.H = false;
            uuid.r = false;
            uuid.u = null;
            uuid.v = null;
            mappings.Add(uuid);
            return mappings;
        }
        /// <summary>
        /// Both sides of the key get catalogName as their catalog; schema, table, column and
        /// constraint names all come from the row.
        /// </summary>
        protected internal override EvdeFen.Sql.ForeignKeyInfo ReadForeignKeyInfo(SchemaRow row, string schema, string table) {
            return new EvdeFen.Sql.ForeignKeyInfo(row.A("KEY_SEQ"), catalogName, row.v("PKTABLE_SCHEMA"), row.v("PKTABLE_NAME"), row.v("PKCOLUMN_NAME"), catalogName, row.v("FKTABLE_SCHEMA"), row.v("FKTABLE_NAME"), row.v("FKCOLUMN_NAME"), row.v("PK_NAME"), row.v("FK_NAME"), row.X("DEFERRABILITY"), null);
        }
        /// <summary>
        /// The catalog is catalogName, while schema and table come from the row rather than from
        /// the arguments.
        /// </summary>
        protected internal override EvdeFen.Sql.PrimaryKeyInfo ReadPrimaryKeyInfo(SchemaRow row, string schema, string table) {
            return new EvdeFen.Sql.PrimaryKeyInfo(row.A("KEY_SEQ"), row.v("PK_NAME"), catalogName, row.v("TABLE_SCHEMA"), row.v("TABLE_NAME"), row.v("COLUMN_NAME"), null);
        }
        /// <summary>
        /// Builds one MetaInfo per reader field from GetSchemaTable and returns an empty list when
        /// no schema table is available. Optional schema columns are tested with IndexOf before
        /// being read. Missing ones fall back to defaults: the loop index for ordinal, 0 for sizes,
        /// !isKey for nullability, and false for read-only and auto-increment.
        /// </summary>
        protected internal override ItemList3<EvdeFen.Sql.MetaInfo> ReadMetaInfos(System.Data.IDataReader reader, EvdeFen.Sql.SqlStatement statement) {
            ItemList3<EvdeFen.Sql.MetaInfo> infos = new ItemList3<EvdeFen.Sql.MetaInfo>();
            DataTable schemaTable = reader.GetSchemaTable();
            if (schemaTable == null) {
                return infos;
            }
            int fieldCount = reader.FieldCount;
            for (int i = 0; i < fieldCount; i++) {
                int ordinal = i;
                var row = schemaTable.Rows[ordinal];
                string catalog = null;
                // Indexing a DataRow by a column name it does not have throws, so this read is
                // wrapped and any failure leaves the catalog null.
                try {
                    catalog = row["BaseCatalogName"] as string;
                } catch (Exception) {
                }
                string schema = row["BaseSchemaName"] as string;
                string tableName = null;
                string tableAlias = null;
                // Table name and alias are taken from the statement only when its column count
                // equals the reader's field count, so positions line up. For example, a statement
                // with 3 columns read against 4 fields leaves both null.
                if (statement != null && statement.GetColumns() != null && statement.GetColumns().Size() == fieldCount) {
                    EvdeFen.Sql.SqlTable table = MetaDataProvider.xu(statement, i);
                    if (table != null) {
                        tableName = table.GetName();
                        tableAlias = table.GetAlias();
                    }
                }
                if (tableName == null) {
                    tableAlias = tableName;
                }
                string columnName = row["ColumnName"] as string;
                bool isKey = schemaTable.Columns.IndexOf("IsKey") > -1 ? MetaDataProvider.xx(row["IsKey"], false) : false;
                // ProviderType is cast straight to int and mapped by MapProviderType, so a
                // DATALINK, XML or unknown column raises an exception here.
                int dataType = MapProviderType((int) row["ProviderType"]);
                string clrType = ClrTypeNames.B(dataType);
                ItemList3<string> extra = new ItemList3<string>();
                extra.Add("SystemDataType");
                extra.Add(clrType);
                infos.Add(new EvdeFen.Sql.MetaInfo(schemaTable.Columns.IndexOf("Ordinal") > -1 ? MetaDataProvider.F(row["Ordinal"], ordinal) : ordinal, catalog, schema, tableName, tableAlias, columnName, columnName, dataType, 0, schemaTable.Columns.IndexOf("ColumnSize") > -1 ? MetaDataProvider.F(row["ColumnSize"], 0) : 0, schemaTable.Columns.IndexOf("NumericPrecision") > -1 ? MetaDataProvider.F(row["NumericPrecision"], 0) : 0, schemaTable.Columns.IndexOf("NumericScale") > -1 ? MetaDataProvider.F(row["NumericScale"], 0) : 0, false, false, false, schemaTable.Columns.IndexOf("IsNullable") > -1 ? MetaDataProvider.xx(row["IsNullable"], !isKey) : !isKey, schemaTable.Columns.IndexOf("IsReadOnly") > -1 ? MetaDataProvider.xx(row["IsReadOnly"], false) : false, isKey, schemaTable.Columns.IndexOf("IsAutoIncrement") > -1 ? MetaDataProvider.xx(row["IsAutoIncrement"], false) : false, null, null, extra));
            }
            return infos;
        }
        /// <summary>
        /// Wraps the DROP in a compound block whose continue handler swallows SQLSTATE 42704, the
        /// undefined-object state, so dropping a table that does not exist succeeds silently while
        /// other errors still surface. The table text is inserted inside the quoted EXECUTE
        /// IMMEDIATE literal.
        /// </summary>
        private void DropTableIgnoringMissing(EvdeFen.Sql.SqlTable table) {
            string tableSql = lj(table);
            tableSql = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(tableSql) : tableSql;
            TextBuilder block = new TextBuilder();
            block.acM("BEGIN\n");
            block.acM("  DECLARE CONTINUE HANDLER FOR SQLSTATE '42704'\n");
            block.acM("  BEGIN END;\n");
            block.acM("  EXECUTE IMMEDIATE 'DROP TABLE {0}';\n");
            block.acM("END\n");
            EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(new EvdeFen.Sql.SqlParser(StringUtil.Hx(block.ToString(), new string[]{tableSql})));
            PK(query, new EvdeFen.Sql.QueryParameterCollection());
        }
        /// <summary>
        /// First runs a query against SYSPROC.ENV_GET_INST_INFO; if that fails, probes QSYS2.TABLES
        /// with WHERE 1 = 0, which returns no rows and only tests that the table exists. Success of
        /// the probe marks the connection as AS400; if both fail, the first error is rethrown.
        /// </summary>
        private void DetectAs400() {
            if (aoz != null) {
                try {
                    v("SELECT SERVICE_LEVEL FROM TABLE(SYSPROC.ENV_GET_INST_INFO())", new EvdeFen.Sql.QueryParameterCollection());
                } catch (Exception db2Error) {
                    try {
                        v("SELECT * FROM QSYS2.TABLES WHERE 1 = 0", new EvdeFen.Sql.QueryParameterCollection());
                        isAs400 = true;
                    } catch (Exception) {
                        throw db2Error;
                    }
                }
            }
        }
        /// <summary>
        /// Builds one MERGE statement with every column, each name as returned by hh. For example,
        /// columns ID and NAME with keys [0], target T and source S give "MERGE INTO T A USING S B
        /// ON (A.ID=B.ID) WHEN MATCHED THEN UPDATE SET A.NAME=B.NAME WHEN NOT MATCHED THEN INSERT
        /// (ID,NAME) VALUES (B.ID,B.NAME)".
        /// </summary>
        private string BuildMergeSql(string target, string source, ItemList3<string> columns, int[] keyIndexes) {
            TextBuilder onClause = new TextBuilder();
            TextBuilder updateClause = new TextBuilder();
            TextBuilder insertColumns = new TextBuilder();
            TextBuilder insertValues = new TextBuilder();
            target = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(target) : target;
            source = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(source) : source;
            for (int i = 0; i < columns.Sl(); i++) {
                string column = columns.Mr(i);
                column = aow.GetStoresUpperCaseIdentifiers() ? StringUtil.aYo(column) : column;
                if (insertColumns.R() > 0) {
                    insertColumns.acM(",");
                }
                insertColumns.acM(hh(column));
                bool isKey = false;
                // A key column goes into the ON clause and is left out of the UPDATE SET list,
                // since it already matches; every column, key or not, is inserted.
                for (int k = 0; k < keyIndexes.Length; k++) {
                    if (keyIndexes[k] == i) {
                        isKey = true;
                        if (onClause.R() > 0) {
                            onClause.acM(" AND ");
                        }
                        onClause.acM("A.").acM(hh(column)).acM("=B.").acM(hh(column));
                        break;
                    }
                }
                if (!isKey) {
                    if (updateClause.R() > 0) {
                        updateClause.acM(",");
                    }
                    updateClause.acM("A.").acM(hh(column)).acM("=B.").acM(hh(column));
                }
                if (insertValues.R() > 0) {
                    insertValues.acM(",");
                }
                insertValues.acM("B.").acM(hh(column));
            }
            // When every column is a key, the UPDATE list is empty and the WHEN MATCHED branch is
            // left out entirely, so matched rows are left as they are.
            return "MERGE INTO " + target + " A USING " + source + " B ON (" + onClause.ToString() + ")" + (updateClause.R() > 0 ? " WHEN MATCHED THEN UPDATE SET " + updateClause.ToString() : "") + " WHEN NOT MATCHED THEN INSERT (" + insertColumns.ToString() + ") VALUES (" + insertValues.ToString() + ")";
        }
        /// <summary>
        /// The static Null field of IBM.Data.DB2Types.DB2Blob is looked up in the assembly that
        /// defines aoz's runtime type, then cached for all instances. When aoz is null and nothing
        /// is cached, null is returned; when the reflection fails, a general Exception is thrown.
        /// </summary>
        private object GetBlobNull() {
            if (blobNull == null && aoz != null) {
                try {
                    blobNull = aoz.GetType().Assembly.GetType("IBM.Data.DB2Types.DB2Blob").GetField("Null").GetValue(null);
                } catch (Exception) {
                    u("Getting the DB2 Binrary Null object is failed.", MetaDataProvider.ank);
                    throw new Exception("Getting the DB2 Binrary Null object is failed.");
                }
            }
            return blobNull;
        }
        /// <summary>
        /// Static check on a provider or connection name: true only when aYV does not reject it and
        /// fL matches either "db2" or "IBM.Data.DB2".
        /// </summary>
        public static bool IsDb2Connection(string name) {
            return !StringUtil.aYV(name) && (StringUtil.fL(name, "db2") || StringUtil.fL(name, "IBM.Data.DB2"));
        }
        /// <summary>
        /// Casts the reader's provider type number to DataTypeCode and folds it onto the internal
        /// codes. Character and graphic kinds give 16, binary kinds and ROWID give 1, and
        /// DECIMAL_FLOAT joins DECIMAL as 7. UNKNOWN_TYPE, DATALINK and XML throw, and any other
        /// value defaults to 16.
        /// </summary>
        private int MapProviderType(int providerType) {
            Db2MetaProvider.DataTypeCode type = (Db2MetaProvider.DataTypeCode) providerType;
            switch (type) {
            case Db2MetaProvider.DataTypeCode.SMALLINT:
                return 10;
            case Db2MetaProvider.DataTypeCode.INTEGER:
                return 11;
            case Db2MetaProvider.DataTypeCode.BIGINT:
                return 12;
            case Db2MetaProvider.DataTypeCode.REAL:
            case Db2MetaProvider.DataTypeCode.REAL370:
                return 15;
            case Db2MetaProvider.DataTypeCode.DOUBLE:
            case Db2MetaProvider.DataTypeCode.FLOAT:
                return 8;
            case Db2MetaProvider.DataTypeCode.DECIMAL:
            case Db2MetaProvider.DataTypeCode.NUMERIC:
            case Db2MetaProvider.DataTypeCode.DECIMAL_FLOAT:
                return 7;
            case Db2MetaProvider.DataTypeCode.DATE:
                return 5;
            case Db2MetaProvider.DataTypeCode.TIME:
                return 17;
            case Db2MetaProvider.DataTypeCode.TIMESTAMP:
                return 6;
            case Db2MetaProvider.DataTypeCode.CHAR:
            case Db2MetaProvider.DataTypeCode.VARCHAR:
            case Db2MetaProvider.DataTypeCode.LONGVARCHAR:
            case Db2MetaProvider.DataTypeCode.GRAPHIC:
            case Db2MetaProvider.DataTypeCode.VARGRAPHIC:
            case Db2MetaProvider.DataTypeCode.LONGVARGRAPHIC:
            case Db2MetaProvider.DataTypeCode.CLOB:
            case Db2MetaProvider.DataTypeCode.DBCLOB:
                return 16;
            case Db2MetaProvider.DataTypeCode.BINARY:
            case Db2MetaProvider.DataTypeCode.VARBINARY:
            case Db2MetaProvider.DataTypeCode.LONGVARBINARY:
            case Db2MetaProvider.DataTypeCode.BLOB:
            case Db2MetaProvider.DataTypeCode.ROWID:
                return 1;
            case Db2MetaProvider.DataTypeCode.UNKNOWN_TYPE:
            case Db2MetaProvider.DataTypeCode.DATALINK:
            case Db2MetaProvider.DataTypeCode.XML:
                throw new Exception("Invalid DataType. Type:" + type);
            default:
                return 16;
            }
        }
        /// <summary>
        /// Rewrites INDEXOF(source, search) as LOCATE(search, source) - 1, turning LOCATE's 1-based
        /// position into one lower. For example, INDEXOF('abc', 'b') becomes LOCATE('b', 'abc') - 1
        /// = 1, and a missing substring gives 0 - 1 = -1.
        /// </summary>
        private sealed class IndexOfRewriter : SqlRewriter {
            public IndexOfRewriter(MetaDataProvider provider, bool visitExpressions, bool visitColumns) : base(provider, visitExpressions, visitColumns) {
            }
            protected override EvdeFen.Sql.SqlExpression Visit(EvdeFen.Sql.SqlExpression expression) {
                if (expression is EvdeFen.Sql.SqlFormulaColumn) {
                    EvdeFen.Sql.SqlFormulaColumn formula = (EvdeFen.Sql.SqlFormulaColumn) expression;
                    if (StringUtil.SD(formula.GetColumnName(), "INDEXOF")) {
                        EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> parameters = formula.GetParameters();
                        EvdeFen.Sql.SqlExpression first = parameters.Get(0);
                        EvdeFen.Sql.SqlExpression second = parameters.Get(1);
                        // The swap is made in the original parameter collection, which the new
                        // LOCATE formula then reuses, so the old formula object sees the swapped
                        // order as well.
                        parameters.Set(0, second);
                        parameters.Set(1, first);
                        EvdeFen.Sql.SqlFormulaColumn locate = new EvdeFen.Sql.SqlFormulaColumn("LOCATE", formula.GetAlias(), parameters, formula.HasAlias(), formula.GetOverClause());
                        return new EvdeFen.Sql.SqlOperationExpression(EvdeFen.Sql.SqlOperationType.MINUS, locate, new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.NUMBER, "1"));
                    }
                }
                return base.Visit(expression);
            }
            /// <summary>
            /// Same rewrite for select-list columns; the subtraction is wrapped in an
            /// SqlOperationColumn, and the original alias and OVER clause stay on the LOCATE
            /// formula.
            /// </summary>
            protected override EvdeFen.Sql.SqlColumn Visit(EvdeFen.Sql.SqlColumn column) {
                if (column is EvdeFen.Sql.SqlFormulaColumn) {
                    EvdeFen.Sql.SqlFormulaColumn formula = (EvdeFen.Sql.SqlFormulaColumn) column;
                    if (StringUtil.SD(formula.GetColumnName(), "INDEXOF")) {
                        EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> parameters = formula.GetParameters();
                        EvdeFen.Sql.SqlExpression first = parameters.Get(0);
                        EvdeFen.Sql.SqlExpression second = parameters.Get(1);
                        parameters.Set(0, second);
                        parameters.Set(1, first);
                        EvdeFen.Sql.SqlFormulaColumn locate = new EvdeFen.Sql.SqlFormulaColumn("LOCATE", formula.GetAlias(), parameters, formula.HasAlias(), formula.GetOverClause());
                        return new EvdeFen.Sql.SqlOperationColumn(new EvdeFen.Sql.SqlOperationExpression(EvdeFen.Sql.SqlOperationType.MINUS, locate, new EvdeFen.Sql.SqlValueExpression(EvdeFen.Sql.SqlValueType.NUMBER, "1")));
                    }
                }
                return base.Visit(column);
            }
        }
    }
}
