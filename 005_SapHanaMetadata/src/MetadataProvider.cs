/*
 * Reads SAP HANA catalog metadata (databases, schemas, tables, views, synonyms, columns, keys,
 * indexes, procedures and function parameters) and turns each result row into the metadata objects
 * of the EvdeFen.Sql layer. Part of the data comes from `{CALLQ ...}` stored-procedure commands
 * whose result columns are found by name through BuildIndexMap. The rest comes from SQL text held
 * in static strings, with a catalog prefix formatted in and @-parameters bound through SqlParser,
 * AuthModeChecker and SqlBuilder. Type codes read from the server are translated by the static
 * mapping tables and functions near the end of the class. The settings object given to SetOptions
 * decides whether system schemas and synonym columns are included and whether raw table or view
 * types are kept.
 */
using System;
using System.Collections.Generic;
using System.Data;

using EvdeFen.Sql;

namespace SapHana.Metadata {
  /// <summary>
  /// Holds one session plus optional settings; every public getter runs its own command against
  /// that session and closes its result set before returning, so calls can be made in any order
  /// once SetOptions has been called.
  /// </summary>
  sealed class MetadataProvider {
    /// <summary>
    /// Shared by every command this class creates; this class never opens or closes the session
    /// itself.
    /// </summary>
    readonly HanaSession session;
    /// <summary>
    /// Applied to the prepared stored-procedure commands and to GetSchemas, while the other plain
    /// query commands here pass ResultSetMode.Default instead.
    /// </summary>
    readonly ResultSetMode resultSetMode;

    /// <summary>
    /// Null until SetOptions runs; ShowSystemObjects tolerates null, but GetColumns, GetViewType
    /// and GetTableType dereference it directly, so SetOptions is a precondition for them.
    /// </summary>
    HanaConnectionSettings settings;
    /// <summary>
    /// Supplies fallback precision, scale and radix for columns whose catalog row leaves those
    /// values null; only ReadColumns consults it.
    /// </summary>
    readonly DataTypeMapper typeMapper;

    /// <summary>
    /// Stores the three collaborators as given; settings stays null here and must be supplied later
    /// through SetOptions.
    /// </summary>
    public MetadataProvider(HanaSession conn, ResultSetMode mode, DataTypeMapper mapper) {
      session = conn;
      resultSetMode = mode;
      typeMapper = mapper;
    }

    /// <summary>
    /// Runs CatalogQuery and keeps only result column 0 (DATABASE_NAME), so DESCRIPTION and
    /// ACTIVE_STATUS are fetched but ignored.
    /// </summary>
    public CatalogInfo[] GetCatalogs() {
      IResultSet rs = new HanaQueryCommand(CatalogQuery, session, ResultSetMode.Default).ExecuteResultSet();
      ItemList3<string> catalogs = new ItemList3<string>();
      while (rs.Next()) {
        // Names are upper-cased before they are stored, so a database listed as "hxe" is returned
        // as "HXE"; a null name would make ToUpper throw.
        catalogs.Add(((string)rs.GetValue(0)).ToUpper());
      }
      rs.Close();
      return CatalogInfo.Build(catalogs.ToArray(typeof(string)));
    }
    
    public PrimaryKeyInfo[] GetPrimaryKeys(string catalog, string schema, string table) {
      // The three inputs are bound positionally; the catalog is upper-cased, while schema and
      // table are passed exactly as the caller gave them.
      HanaPreparedCommand cstmt = new HanaPreparedCommand(session, "{CALLQ  JDBC_GET_PRIMARY_KEYS}", resultSetMode);
      cstmt.Prepare();
      // need to fill in input parameters
      cstmt.SetParameter(0, catalog == null ? null : catalog.ToUpper(), 9);
      cstmt.SetParameter(1, schema, 9);
      cstmt.SetParameter(2, table, 9);
      ItemList3<PrimaryKeyInfo> merger = new ItemList3<PrimaryKeyInfo>();
      IResultSet rs = null;
      try {
        rs = cstmt.ExecuteResultSet();
        // Columns are looked up by normalized alias instead of fixed positions, so the stored
        // procedure may return its columns in any order.
        IndexMap<string, int> columnMap = BuildIndexMap(rs.GetMetadata());
        // The TABLE_CAT lookup result is discarded; the catalog on each key comes from the
        // caller's argument, not from the row.
        columnMap.Get("TABLE_CAT");
        int nameIndex = columnMap.Get("TABLE_NAME");
        int pkNameIndex = columnMap.Get("PK_NAME");
        int schemaIndex = columnMap.Get("TABLE_SCHEM");
        int keyCol = columnMap.Get("COLUMN_NAME");
        int keySeq = columnMap.Get("KEY_SEQ");
        while (rs.Next()) {
          // Each row becomes one key column, so a two-column key such as (ID, VERSION) yields two
          // entries sharing PK_NAME, with KEY_SEQ 1 and 2.
          merger.Add(new PrimaryKeyInfo((short)rs.GetValue(keySeq, 10), (string)rs.GetValue(pkNameIndex, 16), catalog == null ? null : catalog.ToUpper(), (string)rs.GetValue(schemaIndex, 16), (string)rs.GetValue(nameIndex, 16), (string)rs.GetValue(keyCol, 16), null));
        }
      }
      finally {
        // Guarded by the null check because ExecuteResultSet may have thrown before rs was
        // assigned; the finally block still runs ReadLobs on the command.
        if (rs != null) {
          rs.Close();
        }
        if (cstmt != null) {
          cstmt.ReadLobs();
        }
      }
      return merger.ToArray(typeof(PrimaryKeyInfo));
    }

    /// <summary>
    /// Indexes the primary keys by column name so ReadColumns can mark a column as part of the key
    /// with one ContainsKey lookup.
    /// </summary>
    IndexMap<string, PrimaryKeyInfo> GetPrimaryKeyMap(string catalog, string schema, string table) {
      PrimaryKeyInfo[] primaryKeys = GetPrimaryKeys(catalog == null ? null : catalog.ToUpper(), schema, table);
      IndexMap<string, PrimaryKeyInfo> pkMap = new IndexMap<string, PrimaryKeyInfo>();
      foreach (PrimaryKeyInfo pkey in primaryKeys) {
        // The key is the bare column name, so keys of different tables returned by the same call
        // share one name space in this map.
        pkMap.Put(pkey.GetColumnName(), pkey);
      }

      return pkMap;
    }

    /// <summary>
    /// Same flow as GetExportedKeys apart from the stored procedure called; neither method uses
    /// try/finally, so an exception mid-read leaves rs and cstmt to the caller's error path.
    /// </summary>
    public ForeignKeyInfo[] GetImportedKeys(string catalog, string schema, string table) {
      HanaPreparedCommand cstmt = new HanaPreparedCommand(session, "{CALLQ  JDBC_GET_IMPORTED_KEYS_NEW}", resultSetMode);
      cstmt.Prepare();
      // need to fill in input parameters
      cstmt.SetParameter(0, catalog == null ? null : catalog.ToUpper(), 9);
      cstmt.SetParameter(1, schema, 9);
      cstmt.SetParameter(2, table, 9);
      // From here to the end of the loop the reading steps match GetExportedKeys line for line, so
      // a change to one normally belongs in both.
      IResultSet rs = cstmt.ExecuteResultSet();
      IndexMap<string, int> columnMap = BuildIndexMap(rs.GetMetadata());
      int pkeyCat = columnMap.Get("PKTABLE_CAT");
      int pkeySchema = columnMap.Get("PKTABLE_SCHEM");
      int pkeyTable = columnMap.Get("PKTABLE_NAME");
      int pkeyColumn = columnMap.Get("PKCOLUMN_NAME");
      int fkeyCat = columnMap.Get("FKTABLE_CAT");
      int fkeySchema = columnMap.Get("FKTABLE_SCHEM");
      int fkeyTable = columnMap.Get("FKTABLE_NAME");
      int fkeyColumn = columnMap.Get("FKCOLUMN_NAME");
      int pkName = columnMap.Get("PK_NAME");
      int fkName = columnMap.Get("FK_NAME");
      int deferrability = columnMap.Get("DEFERRABILITY");
      int seq = columnMap.Get("KEY_SEQ");

      ForeignKeyList rowset = new ForeignKeyList();

      while(rs.Next()) {
        // KEY_SEQ is read as a string and parsed to a short; the 1 passed to ParseShort is that
        // helper's second argument for the conversion.
        short seqINT = StringUtil.ParseShort((string)rs.GetValue(seq, 16), 1);
        string pkeyCatSTR = (string)rs.GetValue(pkeyCat, 16);
        string pkeySchemaSTR = (string)rs.GetValue(pkeySchema, 16);
        string pkeyTableSTR = (string)rs.GetValue(pkeyTable, 16);
        string pkeyColumnSTR = (string)rs.GetValue(pkeyColumn, 16);
        string fkeyCatSTR = (string)rs.GetValue(fkeyCat, 16);
        string fkeySchemaSTR = (string)rs.GetValue(fkeySchema, 16);
        string fkeyTableSTR = (string)rs.GetValue(fkeyTable, 16);
        string fkeyColumnSTR = (string)rs.GetValue(fkeyColumn, 16);
        string pkeyNameSTR = (string)rs.GetValue(pkName, 16);
        string fkeyNameSTR = (string)rs.GetValue(fkName, 16);
        int deferredSTR = (int)rs.GetValue(deferrability, 11);

        // Both the primary-key and the foreign-key catalog take the caller's upper-cased catalog;
        // the PKTABLE_CAT and FKTABLE_CAT values read above are not passed on.
        ForeignKeyInfo fk = new ForeignKeyInfo(seqINT, catalog == null ? null : catalog.ToUpper(), pkeySchemaSTR, pkeyTableSTR, pkeyColumnSTR, 
          catalog == null ? null : catalog.ToUpper(), fkeySchemaSTR, fkeyTableSTR, fkeyColumnSTR, pkeyNameSTR, fkeyNameSTR, deferredSTR, null);
        rowset.AddItem(fk);
      }
      rs.Close();
      cstmt.ReadLobs();

      return rowset.ToArray();
    }

    /// <summary>
    /// Differs from GetImportedKeys only in calling JDBC_GET_EXPORTED_KEYS_NEW; row parsing and the
    /// ForeignKeyInfo built from each row are the same.
    /// </summary>
    public ForeignKeyInfo[] GetExportedKeys(string catalog, string schema, string table) {
      HanaPreparedCommand cstmt = new HanaPreparedCommand(session, "{CALLQ  JDBC_GET_EXPORTED_KEYS_NEW}", resultSetMode);
      cstmt.Prepare();
      // need to fill in input parameters
      cstmt.SetParameter(0, catalog == null ? null : catalog.ToUpper(), 9);
      cstmt.SetParameter(1, schema, 9);
      cstmt.SetParameter(2, table, 9);
      IResultSet rs = cstmt.ExecuteResultSet();
      IndexMap<string, int> columnMap = BuildIndexMap(rs.GetMetadata());
      int pkeyCat = columnMap.Get("PKTABLE_CAT");
      int pkeySchema = columnMap.Get("PKTABLE_SCHEM");
      int pkeyTable = columnMap.Get("PKTABLE_NAME");
      int pkeyColumn = columnMap.Get("PKCOLUMN_NAME");
      int fkeyCat = columnMap.Get("FKTABLE_CAT");
      int fkeySchema = columnMap.Get("FKTABLE_SCHEM");
      int fkeyTable = columnMap.Get("FKTABLE_NAME");
      int fkeyColumn = columnMap.Get("FKCOLUMN_NAME");
      int pkName = columnMap.Get("PK_NAME");
      int fkName = columnMap.Get("FK_NAME");
      int deferrability = columnMap.Get("DEFERRABILITY");
      int seq = columnMap.Get("KEY_SEQ");

      ForeignKeyList rowset = new ForeignKeyList();

      while (rs.Next()) {
        short seqINT = StringUtil.ParseShort((string)rs.GetValue(seq, 16), 1);
        string pkeyCatSTR = (string)rs.GetValue(pkeyCat, 16);
        string pkeySchemaSTR = (string)rs.GetValue(pkeySchema, 16);
        string pkeyTableSTR = (string)rs.GetValue(pkeyTable, 16);
        string pkeyColumnSTR = (string)rs.GetValue(pkeyColumn, 16);
        string fkeyCatSTR = (string)rs.GetValue(fkeyCat, 16);
        string fkeySchemaSTR = (string)rs.GetValue(fkeySchema, 16);
        string fkeyTableSTR = (string)rs.GetValue(fkeyTable, 16);
        string fkeyColumnSTR = (string)rs.GetValue(fkeyColumn, 16);
        string pkeyNameSTR = (string)rs.GetValue(pkName, 16);
        string fkeyNameSTR = (string)rs.GetValue(fkName, 16);
        int deferredSTR = (int)rs.GetValue(deferrability, 11);

        ForeignKeyInfo fk = new ForeignKeyInfo(seqINT, catalog == null ? null : catalog.ToUpper(), pkeySchemaSTR, pkeyTableSTR, pkeyColumnSTR,
          catalog == null ? null : catalog.ToUpper(), fkeySchemaSTR, fkeyTableSTR, fkeyColumnSTR, pkeyNameSTR, fkeyNameSTR, deferredSTR, null);
        rowset.AddItem(fk);
      }
      rs.Close();
      cstmt.ReadLobs();

      return rowset.ToArray();
    }

    /// <summary>
    /// Runs ColumnQuery or SynonymColumnQuery and appends one ColumnInfo per row to result, so
    /// repeated calls with the same list add up; pkMap decides the primary-key flag.
    /// </summary>
    void ReadColumns(string catalog, string schema, string table, string resultSetStoredprocedure, 
      ColumnList result, IndexMap<string, PrimaryKeyInfo> pkMap) {
      HanaPreparedCommand cstmt = new HanaPreparedCommand(session, resultSetStoredprocedure, resultSetMode);
      cstmt.Prepare();
      // need to fill in input parameters
      cstmt.SetParameter(0, schema, 9);
      cstmt.SetParameter(1, schema, 9);
      cstmt.SetParameter(2, table, 9);
      cstmt.SetParameter(3, table, 9);
      cstmt.SetParameter(4, schema, 9);
      cstmt.SetParameter(5, schema, 9);
      cstmt.SetParameter(6, table, 9);
      cstmt.SetParameter(7, table, 9);

      // Both column queries select the same fourteen columns in the same order, so the fixed
      // positions below serve either query.
      IResultSet rs = cstmt.ExecuteResultSet();

      // By the query's select order, positions 0 to 13 are TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME,
      // ORDINAL_POSITION, DATA_TYPE_ID, DATA_TYPE, COLUMN_DEFAULT, IS_NULLABLE, NUMERIC_PRECISION,
      // NUMERIC_SCALE, CHARACTER_MAXIMUM_LENGTH, DATETIME_PRECISION, IS_AUTOINCREMENT and
      // COMMENTS; the positions below are used as they stand.
      int nameIndex = 0;
      int idxIndex = 1;
      int typeIndex = 2;
      int defaultIndex = 3;
      int nnableIndex = 4;
      int ordPosIndex = 5;
      int precIndex = 10;
      int decPlacesIndex = 8;
      int colSizeIndex = 11;
      int radixIndex = 9;
      int isnullIndex = 7;
      int autoIncIndex = 12;
      int commentIndex = 13;

      while (rs.Next()) {
        // Position 3 holds ORDINAL_POSITION, and subtracting one makes it zero-based, so a catalog
        // POSITION of 1 becomes pos 0.
        int pos = (int)rs.GetValue(defaultIndex, 11) - 1;
        // Position 4 holds DATA_TYPE_ID, which MapTypeId turns into this layer's type code; an id
        // missing from TypeTable yields -99.
        int sqlDataType = MapTypeId((int)rs.GetValue(nnableIndex, 11));
        Object decPlaces = rs.GetValue(decPlacesIndex);
        Object prec = rs.GetValue(precIndex);
        Object radix = rs.GetValue(radixIndex);
        string columnName = (string)rs.GetValue(typeIndex);
        string dtype = (string)rs.GetValue(ordPosIndex);
        // Position 5 holds the DATA_TYPE name after the query's CASE has folded CHAR, NCHAR and
        // BINARY into their VAR forms; only DATE, TIME and TIMESTAMP take this first branch.
        if ("DATE".Equals(dtype) || "TIME".Equals(dtype) || "TIMESTAMP".Equals(dtype)) {
          decPlaces = rs.GetValue(colSizeIndex);
          radix = -1;
          prec = decPlaces;
        } else if (prec != null) {
          radix = 0;
          decPlaces = 0;
        } else if (decPlaces != null) {
          prec = this.typeMapper.GetPrecision(sqlDataType);
          if (radix == null) { radix = -1; }
        } else if (prec == null) {
          decPlaces = this.typeMapper.GetScale(sqlDataType);
          radix = this.typeMapper.GetRadix(sqlDataType);
          prec = this.typeMapper.GetPrecision(sqlDataType);
        }
        bool required = false;
        bool readOnly = false;
        bool searchable = false;

        // Column 7 is IS_NULLABLE, which the catalog gives as TRUE or FALSE.
        bool existed = (bool)rs.GetValue(isnullIndex, 3);
        bool supportsReturn = false;
        // Columns not listed by GetPrimaryKeys for the same catalog, schema and table arguments
        // are reported as non-key.
        bool pk = pkMap.ContainsKey(columnName);
        // Column 12 is IS_AUTOINCREMENT, which the query builds from GENERATION_TYPE as TRUE or
        // FALSE.
        bool autoInc = (bool)rs.GetValue(autoIncIndex, 3);
        string remarks = (string)rs.GetValue(commentIndex, 16);
        string colName = (string)rs.GetValue(typeIndex, 16);

        // The native metadata is a two-item list: the fixed label "SystemDataType" followed by the
        // DATA_TYPE name from position 5.
        ItemList3<string> nativeTypeMetadata = new ItemList3<string>();
        nativeTypeMetadata.Add("SystemDataType");
        nativeTypeMetadata.Add((string)rs.GetValue(ordPosIndex, 16));

        // The three object values are unboxed with (int) casts, so each branch above has to leave
        // a boxed int in prec, decPlaces and radix.
        ColumnInfo column = new ColumnInfo(pos, catalog == null ? null : catalog.ToUpper(), (string)rs.GetValue(nameIndex, 16), (string)rs.GetValue(idxIndex, 16), colName, sqlDataType, 0, (int)prec, (int)decPlaces,
          (int)radix, required, readOnly, searchable, existed, supportsReturn, pk, autoInc, remarks, null, nativeTypeMetadata);
        result.AddItem(column);
      }
      // ReadLobs is called only after the result set is closed, matching the order used by the
      // other stored-procedure readers.
      rs.Close();
      cstmt.ReadLobs();
    }

    /// <summary>
    /// The primary keys are fetched first because ReadColumns needs the complete map before it
    /// builds any column.
    /// </summary>
    public ColumnInfo[] GetColumns(string catalog, string schema, string table) {
      IndexMap<string, PrimaryKeyInfo> pkMap = this.GetPrimaryKeyMap(catalog == null ? null : catalog.ToUpper(), schema, table);
      ColumnList colVector = new ColumnList();
      this.ReadColumns(catalog == null ? null : catalog.ToUpper(), schema, table, ColumnQuery, colVector, pkMap);
      // With system objects enabled, synonym columns are appended after all table and view
      // columns, so the result is ordered within each query but not across the two.
      if (this.settings.IncludeSystemObjects) {
        this.ReadColumns(catalog == null ? null : catalog.ToUpper(), schema, table, SynonymColumnQuery, colVector, pkMap);
      }
      return colVector.ToArray();
    }

    /// <summary>
    /// Upper-cases the catalog, binds schema and name pattern, and maps PROCEDURE_SCHEM,
    /// PROCEDURE_NAME, PROCEDURE_TYPE and REMARKS of each row into an SpInfo.
    /// </summary>
    public SpInfo[] GetProcedures(string catalog, string schema, string proc) {
      HanaPreparedCommand cstmt = new HanaPreparedCommand(session, "{CALLQ  JDBC_GET_PROCEDURES}", resultSetMode);
      cstmt.Prepare();
      // need to fill in input parameters
      cstmt.SetParameter(0, catalog == null ? null : catalog.ToUpper(), 9);
      cstmt.SetParameter(1, schema, 9);
      // A null name pattern becomes "%", which matches every procedure name in the schema.
      cstmt.SetParameter(2, proc == null ? "%" : proc, 9);
      IResultSet rs = cstmt.ExecuteResultSet();
      IndexMap<string, int> columnMap = BuildIndexMap(rs.GetMetadata());
      columnMap.Get("PROCEDURE_CAT");
      int schemaIndex = columnMap.Get("PROCEDURE_SCHEM");
      int procNameIndex = columnMap.Get("PROCEDURE_NAME");
      int typeIndex = columnMap.Get("PROCEDURE_TYPE");
      int remarksIndex = columnMap.Get("REMARKS");

      ProcedureList merger = new ProcedureList();
      while (rs.Next()) {
        SpInfo sp = new SpInfo(catalog == null ? null : catalog.ToUpper(), (string)rs.GetValue(schemaIndex, 16), (string)rs.GetValue(procNameIndex, 16),
          (string)rs.GetValue(typeIndex, 16), (string)rs.GetValue(remarksIndex, 16), null);
        merger.AddItem(sp);
      }

      rs.Close();
      cstmt.ReadLobs();

      return merger.ToArray();
    }

    /// <summary>
    /// Reads one SpParameterInfo per result row; unlike ReadParameters, it converts
    /// ORDINAL_POSITION to zero-based and derives the type from DATA_TYPE and TYPE_NAME.
    /// </summary>
    public SpParameterInfo[] GetProcedureColumns(string catalog, string schema, string proc) {
      HanaPreparedCommand cstmt = new HanaPreparedCommand(session, "{CALLQ  JDBC_GET_PROCEDURE_COLUMNS}", resultSetMode);
      cstmt.Prepare();
      // need to fill in input parameters
      cstmt.SetParameter(0, catalog == null ? null : catalog.ToUpper(), 9);
      cstmt.SetParameter(1, schema, 9);
      cstmt.SetParameter(2, proc, 9);
      // The fourth parameter is the column-name pattern, and "%" asks for every parameter of the
      // matched procedures.
      cstmt.SetParameter(3, "%", 9);

      IResultSet rs = cstmt.ExecuteResultSet();

      IndexMap<string, int> columnMap = BuildIndexMap(rs.GetMetadata());
      columnMap.Get("PROCEDURE_CAT");
      int schemaIndex = columnMap.Get("PROCEDURE_SCHEM");
      int procIndex = columnMap.Get("PROCEDURE_NAME");
      int colIndex = columnMap.Get("COLUMN_NAME");
      int colTypeIndex = columnMap.Get("COLUMN_TYPE");
      int typeIndex = columnMap.Get("DATA_TYPE");
      int lengthIndex = columnMap.Get("LENGTH");
      int precIndex = columnMap.Get("PRECISION");
      int ordinalIndex = columnMap.Get("ORDINAL_POSITION");
      int decPlacesIndex = columnMap.Get("SCALE");
      int remarksIndex = columnMap.Get("REMARKS");
      int isnullIndex = columnMap.Get("IS_NULLABLE");
      int typeNameIndex = columnMap.Get("TYPE_NAME");

      ParameterList merger = new ParameterList();

      while (rs.Next()) {
        // ORDINAL_POSITION is passed on as pos - 1 below, so a first parameter at position 1
        // becomes index 0.
        int pos = (int)rs.GetValue(ordinalIndex, 11);
        bool existed = StringUtil.EqualsIgnoreCase("YES", (string)rs.GetValue(isnullIndex, 16));
        bool supportsReturn = false;
        object typeC = rs.GetValue(typeIndex, 11);
        // A null DATA_TYPE is replaced by NullType (0) so the (int) unboxing below cannot fail;
        // ToDataTypeCode then falls through to 16 for it.
        if (typeC == null) { typeC = MetadataProvider.JdbcTypeCodes.NullType; }
        string typeNameC = (string)rs.GetValue(typeNameIndex, 16);
        // TYPE_NAME matters only when the code is OtherType, where ST_GEOMETRY and ST_POINT map to
        // 1.
        int type = ToDataTypeCode((int) typeC, typeNameC);
        SpParameterInfo para = new SpParameterInfo(pos - 1, (string)rs.GetValue(colIndex, 16), catalog == null ? null : catalog.ToUpper(), (string)rs.GetValue(schemaIndex, 16), (string)rs.GetValue(procIndex, 16), (string)rs.GetValue(colIndex, 16),
          (int)rs.GetValue(colTypeIndex, 11), type, (int)rs.GetValue(lengthIndex, 11), (int)rs.GetValue(precIndex, 11), (int)rs.GetValue(decPlacesIndex, 11), 
          existed, supportsReturn, typeNameC, (string)rs.GetValue(remarksIndex, 16), null);
        merger.AddItem(para);
      }
      rs.Close();
      cstmt.ReadLobs();

      return merger.ToArray();
    }

    /// <summary>
    /// Calls JDBC_GET_INDEX_INFO and builds one IndexInfo per row, so an index on two columns
    /// appears as two entries with ORDINAL_POSITION 1 and 2.
    /// </summary>
    public IndexInfo[] GetIndexInfo(string catalog, string schema, string table) {
      HanaPreparedCommand cstmt = new HanaPreparedCommand(session, "{CALLQ  JDBC_GET_INDEX_INFO}", resultSetMode);
      cstmt.Prepare();
      // need to fill in input parameters
      cstmt.SetParameter(0, catalog == null ? null : catalog.ToUpper(), 9);
      cstmt.SetParameter(1, schema, 9);
      cstmt.SetParameter(2, table, 9);
      // The last two parameters are integers bound with a different type argument from the string
      // parameters above; their values are fixed here and never come from the caller.
      cstmt.SetParameter(3, 0, 3);
      cstmt.SetParameter(4, 1, 3);
      IResultSet rs = cstmt.ExecuteResultSet();
      IndexMap<string, int> columnMap = BuildIndexMap(rs.GetMetadata());
      IndexList colVector = new IndexList();
      int ordinalPosIndex = columnMap.Get("ORDINAL_POSITION");
      columnMap.Get("TABLE_CAT");
      int tSchemaIndex = columnMap.Get("TABLE_SCHEM");
      int tableIndex = columnMap.Get("TABLE_NAME");
      int columnIndex = columnMap.Get("COLUMN_NAME");
      int indexIndex = columnMap.Get("INDEX_NAME");
      int typeIndex = columnMap.Get("TYPE");
      int ascIndex = columnMap.Get("ASC_OR_DESC");
      int nonUniqueIndex = columnMap.Get("NON_UNIQUE");

      while (rs.Next()) {
        bool clust = false;
        // NON_UNIQUE is read as a boolean and negated, so a row with NON_UNIQUE false reports
        // unique true; every entry reports clustered false.
        bool unique = !(bool)(rs.GetValue(nonUniqueIndex, 3));
        IndexInfo indexInfo = new IndexInfo(catalog == null ? null : catalog.ToUpper(), (string)rs.GetValue(tSchemaIndex, 16), (string)rs.GetValue(tableIndex, 16), (string)rs.GetValue(indexIndex, 16),
        (string)rs.GetValue(columnIndex, 16), unique, clust, (int)rs.GetValue(typeIndex, 11), (string)rs.GetValue(ascIndex, 16), (int)rs.GetValue(ordinalPosIndex, 11), null);
        colVector.AddItem(indexInfo);
      }
      rs.Close();
      cstmt.ReadLobs();

      return colVector.ToArray();
    }

    /// <summary>
    /// Maps each result column's normalized alias to its zero-based position; for metadata aliases
    /// TABLE_CAT, TABLE_SCHEM, TABLE_NAME the map holds TABLE_NAME -&gt; 2.
    /// </summary>
    static IndexMap<string, int> BuildIndexMap(ColumnInfo[] colMeta) {
      IndexMap<string, int> idxMap = new IndexMap<string, int>();
      int i = 0;
      foreach (ColumnInfo colInfo in colMeta) {
        // The counter follows array order, so positions line up with the indexes later passed to
        // IResultSet.GetValue.
        idxMap.Put(StringUtil.NormalizeName(colInfo.GetColumnAlias()), i++);
      }
      return idxMap;
    }

    /// <summary>
    /// Despite the name, runs ViewQuery, so the result holds views and view synonyms;
    /// GetTablesAndViews is the method that lists tables.
    /// </summary>
    public TableInfo[] GetTables(string catalog, string schema) {
      // A catalog becomes a quoted prefix placed in front of each SYS view name, so catalog mydb
      // gives "MYDB". before SYS; a null or empty catalog leaves the names unqualified.
      string fullyName = StringUtil.IsNullOrEmpty(catalog) ? "" : (Quote(catalog.ToUpper()) + ".");
      // Format fills {0} and {1} before parsing, so the prefix is part of the SQL text, while the
      // schema stays a bound @SchemaName parameter.
      SqlParser parser = SqlParser.Parse(StringUtil.Format(ViewQuery, true, new object[] { fullyName, fullyName}));
      QueryParameterCollection paras = new QueryParameterCollection();
      paras.Add(new QueryParameter("@SchemaName", schema));
      SqlBuilder builder = SqlBuilder.CreateBuilder();
      builder.SetBuildOptions(QueryBuildOptions);
      AuthModeChecker.BindParameters(parser, paras, null);
      // When the bound schema is SQL NULL, the query's OR @SchemaName IS NULL branch matches every
      // schema.
      IResultSet rs = new HanaQueryCommand(builder.Build(parser.GetStatement()), session, ResultSetMode.Default).ExecuteResultSet();
      TableList merger = new TableList();

      while (rs.Next() == true) {
        string shema = catalog == null ? null : catalog.ToUpper();
        string tableSchema = (string)rs.GetValue(0);
        string tableName = (string)rs.GetValue(1);
        string tableType = (string)rs.GetValue(2);
        string remarks = (string)rs.GetValue(3);
        // System schemas are dropped unless settings enable system objects; with settings still
        // null, ShowSystemObjects returns false and they are dropped.
        if (ShowSystemObjects() || !IsSystemSchema(tableSchema)) {
          TableInfo table_ = new TableInfo(shema, tableSchema, tableName, GetViewType(tableType), null, remarks, false, null);
          merger.AddItem(table_);
        }
      }
      rs.Close();
      return merger.ToArray();
    }

    /// <summary>
    /// Keeps the type text from ViewQuery, such as CALC VIEW or SYNONYM, only when
    /// IncludeTableTypes is set; otherwise every row is reported as VIEW.
    /// </summary>
    string GetViewType(string str) {
      if (this.settings.IncludeTableTypes) { return str; }
      return "VIEW";
    }

    /// <summary>
    /// Runs TableQuery, so the result holds tables and table synonyms, filtered by schema the same
    /// way as GetTables.
    /// </summary>
    public TableInfo[] GetTablesAndViews(string catalog, string schema) {
      string fullyName = StringUtil.IsNullOrEmpty(catalog) ? "" : (Quote(catalog.ToUpper()) + ".");
      SqlParser parser = SqlParser.Parse(StringUtil.Format(TableQuery, true, new object[] { fullyName, fullyName }));
      QueryParameterCollection paras = new QueryParameterCollection();
      paras.Add(new QueryParameter("@SchemaName", schema));
      SqlBuilder builder = SqlBuilder.CreateBuilder();
      builder.SetBuildOptions(QueryBuildOptions);
      AuthModeChecker.BindParameters(parser, paras, null);
      IResultSet rs = new HanaQueryCommand(builder.Build(parser.GetStatement()), session, ResultSetMode.Default).ExecuteResultSet();
      TableList merger = new TableList();

      while (rs.Next() == true) {
        string shema = catalog == null ? null : catalog.ToUpper();
        string tableSchema = (string)rs.GetValue(0);
        string tableName = (string)rs.GetValue(1);
        string tableType = (string)rs.GetValue(2);
        string remarks = (string)rs.GetValue(3);
        if (ShowSystemObjects() || !IsSystemSchema(tableSchema)) {
          // A row is skipped only when both names match, so SYS_AFL_GENERATOR_PARAMETERS in any
          // schema other than SYSTEM is still listed.
          if(!"SYS_AFL_GENERATOR_PARAMETERS".Equals(tableName) || !"SYSTEM".Equals(tableSchema)) {
            TableInfo table_ = new TableInfo(shema, tableSchema, tableName, GetTableType(tableType), null, remarks, false, null);
            merger.AddItem(table_);
          }
        }
      }
      rs.Close();
      return merger.ToArray();
    }

    /// <summary>
    /// Mirrors GetViewType: the detailed type such as SYSTEM TABLE or GLOBAL TEMPORARY is kept only
    /// with IncludeTableTypes, otherwise TABLE is returned.
    /// </summary>
    string GetTableType(string str) {
      if (this.settings.IncludeTableTypes) { return str; }
      return "TABLE";
    }

    /// <summary>
    /// Wraps the name in double quotes and doubles any embedded quote, so A"B becomes "A""B"; a
    /// null argument makes Replace throw.
    /// </summary>
    string Quote(string str){return "\"" + str.Replace("\"", "\"\"") + "\"";}

    /// <summary>
    /// Builds the SYS.FUNCTIONS query, reads every row through ReadProcedures, then closes the
    /// result set here because ReadProcedures does not.
    /// </summary>
    public SpInfo[] GetProceduresByName(string catalog, string schema, string proc) {
      IResultSet rs = new HanaQueryCommand(BuildProcedureQuery(catalog == null ? null : catalog.ToUpper(), schema, proc), session, ResultSetMode.Default).ExecuteResultSet();
      SpInfo[] merger = ReadProcedures(catalog == null ? null : catalog.ToUpper(), rs);
      rs.Close();

      return merger;
    }

    /// <summary>
    /// Consumes rs to the end but leaves closing it to the caller; cat is upper-cased again on each
    /// row, which has no effect when already upper-cased.
    /// </summary>
    public SpInfo[] ReadProcedures(string cat, IResultSet rs) {
      ProcedureList merger = new ProcedureList();

      while (rs.Next()) {
        string catstr = cat == null ? null : cat.ToUpper();
        // By FunctionQuery's select order, positions 0 to 3 are SCHEMA_NAME, FUNCTION_NAME,
        // DEFINITION and FUNCTION_TYPE, so procType below holds DEFINITION and remarks holds
        // FUNCTION_TYPE.
        string schema = (string)rs.GetValue(0);
        string pname = (string)rs.GetValue(1);
        string procType = (string)rs.GetValue(2);
        string remarks = (string)rs.GetValue(3);
        SpInfo sp = new SpInfo(catstr, schema, pname, pname, remarks, false, procType, null);
        merger.AddItem(sp);
      }

      return merger.ToArray();
    }

    /// <summary>
    /// Returns SQL text with the parameters already bound through SqlBuilder, so callers run it as
    /// a plain query without further binding.
    /// </summary>
    public string BuildProcedureQuery(string catalog, string schema, string proc) {
      // Each filter is used only when its value is neither empty nor the literal string null in
      // any letter case, so "NULL" behaves like a missing value.
      bool useSchema = !StringUtil.IsNullOrEmpty(schema) && !StringUtil.EqualsIgnoreCase("null", schema);
      bool useProcName = !StringUtil.IsNullOrEmpty(proc) && !StringUtil.EqualsIgnoreCase("null", proc);
      bool useNames = !StringUtil.IsNullOrEmpty(catalog) && !StringUtil.EqualsIgnoreCase("null", catalog);
      string stmt = !useNames ?
        StringUtil.Format(FunctionQuery, true, new object[] {"", ""}) :
       StringUtil.Format(FunctionQuery, true, new object[] { Quote(catalog.ToUpper()) + ".", Quote(catalog.ToUpper()) + "."});
      // Three shapes result: schema="S" with proc="F" gives both conditions joined by AND, schema
      // alone gives only the SCHEMA_NAME test, and neither value leaves no WHERE clause.
      if (useSchema & useProcName) {
        stmt += " WHERE SCHEMA_NAME = @SchemaName AND FUNCTION_NAME = @FunctionName ";
      } else if(useSchema || useProcName) {
        stmt += useSchema ? " WHERE SCHEMA_NAME = @SchemaName " : " WHERE FUNCTION_NAME = @FunctionName ";
      }
      SqlParser parser = SqlParser.Parse(stmt);
      QueryParameterCollection paras = new QueryParameterCollection();
      // Parameters are added only when their placeholder was appended above, so the parser never
      // sees an unreferenced parameter.
      if (useProcName) { paras.Add(new QueryParameter("@FunctionName", proc)); }
      if (useSchema) { paras.Add(new QueryParameter("@SchemaName", schema)); }
      SqlBuilder builder = SqlBuilder.CreateBuilder();
      builder.SetBuildOptions(QueryBuildOptions);
      AuthModeChecker.BindParameters(parser, paras, null);
      return builder.Build(parser.GetStatement());
    }

    /// <summary>
    /// Builds the function-parameter query, placing the same filter once in each UNION branch; the
    /// catalog argument is not read by this body.
    /// </summary>
    public string BuildParameterQuery(string catalog, string schema, string proc) {
      string where = "";
      string innerWhere = "";
      // As named here, useProcName is set when a schema is given and useNames when a procedure
      // name is given; the empty and "null" rules match BuildProcedureQuery.
      bool useProcName = !StringUtil.IsNullOrEmpty(schema) && !StringUtil.EqualsIgnoreCase("null", schema);
      bool useNames = !StringUtil.IsNullOrEmpty(proc) && !StringUtil.EqualsIgnoreCase("null", proc);
      if (useProcName & useNames) {
        where = " WHERE FP.SCHEMA_NAME = @SchemaName AND FP.FUNCTION_NAME = @FunctionName ";
        innerWhere = " WHERE FPC.SCHEMA_NAME = @SchemaName AND FPC.FUNCTION_NAME = @FunctionName ";
      } else if (useProcName || useNames) {
        where = useProcName ? " WHERE FP.SCHEMA_NAME = @SchemaName " : " WHERE FP.FUNCTION_NAME = @FunctionName ";
        innerWhere = useProcName ? " WHERE FPC.SCHEMA_NAME = @SchemaName " : " WHERE FPC.FUNCTION_NAME = @FunctionName ";
      }

      // {0} receives the filter on FP (scalar parameters) and {1} the matching filter on FPC
      // (table-type parameter columns), so both branches select the same functions.
      SqlParser parser = SqlParser.Parse(StringUtil.Format(FunctionParameterQuery, true, new object[] { where, innerWhere }));
      QueryParameterCollection paras = new QueryParameterCollection();
      if (useNames) { paras.Add(new QueryParameter("@FunctionName", proc)); }
      if (useProcName) { paras.Add(new QueryParameter("@SchemaName", schema)); }
      SqlBuilder builder = SqlBuilder.CreateBuilder();
      builder.SetBuildOptions(QueryBuildOptions);
      AuthModeChecker.BindParameters(parser, paras, null);
      return builder.Build(parser.GetStatement());
    }

    /// <summary>
    /// Reads FunctionParameterQuery rows by position: 0 SCHEMA_NAME, 1 FUNCTION_NAME, 2
    /// FUNCTION_ID, 3 PARAMETER_NAME, 4 DATA_TYPE_NAME, 5 DATA_TYPE_ID, 6 COLUMNSIZE, 7 SCALE, 8
    /// ORDINAL, 9 PARAM_TYPE, 10 IS_NULLABLE; like ReadProcedures, it leaves rs open.
    /// </summary>
    public SpParameterInfo[] ReadParameters(string catalog, IResultSet rs) {
      ParameterList merger = new ParameterList();

      while (rs.Next() == true) {
        string schema = (string)rs.GetValue(0);
        string pname = (string)rs.GetValue(1);
        // FUNCTION_ID is unboxed as long and turned into text; the resulting string is what is
        // passed to SpParameterInfo as its second argument.
        string pid = Convert.ToString((long)rs.GetValue(2));
        string pColName = (string)rs.GetValue(3);
        string dataTypeName = (string)rs.GetValue(4);
        int type = (int)rs.GetValue(5, 11);
        int size = (int)rs.GetValue(6, 11);
        string scaleI;
        // Unboxing a null or non-int SCALE throws, and the catch turns any such failure into "0",
        // so a parameter without a scale gets scale 0.
        try { scaleI = Convert.ToString((int)rs.GetValue(7)); }
        catch (Exception) { scaleI = "0"; }
        int ordinal = (int)rs.GetValue(8, 11);
        string boolStatus = (string)rs.GetValue(9);
        bool existed = StringUtil.ParseBool((string)rs.GetValue(10), false);
        bool supportsReturn = false;

        int precInt = 0;
        // Parses the scale text back to an int; any exception leaves precInt at 0.
        try { precInt = StringUtil.ParseInt(scaleI, 0); }
        catch (Exception) { }
        int colSizeInt = 0;
        // boolStatus holds position 9, PARAM_TYPE, and its parsed value, or 0 when parsing throws,
        // is what goes into colSizeInt.
        try { colSizeInt = StringUtil.ParseInt(boolStatus, 0); }
        catch (Exception) { }
        // ordinal is passed as read, not reduced by one as in GetProcedureColumns, and the type
        // comes from MapTypeId on DATA_TYPE_ID, giving -99 for unknown ids.
        SpParameterInfo parameter = new SpParameterInfo(ordinal, pid, catalog == null ? null : catalog.ToUpper(), schema, pname, pname, pColName, colSizeInt, MapTypeId(type), size, 0, precInt, 
          existed, supportsReturn, dataTypeName, null, null);
        merger.AddItem(parameter);
      }

      return merger.ToArray();
    }

    /// <summary>
    /// Combines BuildParameterQuery and ReadParameters, closing the result set itself because
    /// ReadParameters leaves it open.
    /// </summary>
    public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string proc) {
      IResultSet rs = new HanaQueryCommand(BuildParameterQuery(catalog == null ? null : catalog.ToUpper(), schema, proc), session, ResultSetMode.Default).ExecuteResultSet();
      SpParameterInfo[] merger = ReadParameters(catalog == null ? null : catalog.ToUpper(), rs);
      rs.Close();
      return merger;
    }

    /// <summary>
    /// Lists distinct schema names; with a catalog, only the SYS.SCHEMAS part is prefixed, while
    /// synonym schemas are always read from the unprefixed SYS.SYNONYMS.
    /// </summary>
    public SchemaInfo[] GetSchemas(string catalog) {
      string fullyName = StringUtil.IsNullOrEmpty(catalog) ? "" : (Quote(catalog.ToUpper()) + ".");
      // This query runs with the configured resultSetMode field, unlike GetTables and
      // GetTablesAndViews, which pass ResultSetMode.Default.
      IResultSet rs = new HanaQueryCommand(StringUtil.Format(SchemaQuery, true, new object[] { fullyName, fullyName }), session, resultSetMode).ExecuteResultSet();
      ItemList3<SchemaInfo> merger = new ItemList3<SchemaInfo>();
      while (rs.Next() == true) {
        string schema = (string)rs.GetValue(0);
        // Uses the same system-schema filter as the table and view listings, so _SYS_BIC is hidden
        // unless system objects are enabled.
        if (ShowSystemObjects() || !IsSystemSchema(schema)) {
          SchemaInfo schemas = new SchemaInfo(catalog == null ? null : catalog.ToUpper(), schema, null);
          merger.Add(schemas);
        }
      }
      rs.Close();
      return merger.ToArray(typeof(SchemaInfo));
    }

    /// <summary>
    /// Replaces the settings reference used by the include flags; it can be called again later and
    /// affects only calls made afterwards.
    /// </summary>
    public void SetOptions(HanaConnectionSettings extendedProps) {
      this.settings = extendedProps;
    }

    /// <summary>
    /// Null-safe read of IncludeSystemObjects: without settings, system objects are hidden.
    /// </summary>
    bool ShowSystemObjects() {
      if (settings == null) {return false;}
      return settings.IncludeSystemObjects;
    }

    /// <param name="results">The columns to convert to column metadata</param>
    /// <returns> A default/generic ColumnInfo array </returns>
    public static ColumnInfo[] ToColumnInfos(ColumnInfo2[] results ) {
      // Builds one MetaInfo per input column, with position i in input order, an empty first text
      // value and the table name, or an empty string, in the remarks slot.
      ColumnList resultMeta = new ColumnList();
      string blank_str = "";

      for (int i = 0; i < results.Length; i++) {
        ColumnInfo2 result = results[i];
         
        // tableName is carried in the remarks argument; a null table name becomes "" so the slot
        // is never null.
        string remarks = (result.tableName != null) ? result.tableName : "";
        // The three values from GetPrecisionAndScale are passed to MetaInfo in array order, right
        // after the fixed 0 argument.
        int[] prec_scale = GetPrecisionAndScale(result.typeId, result.precision, result.scale);
        
        ItemList3<string> nativeTypeMetadata = new ItemList3<string>();
        nativeTypeMetadata.Add("SystemDataType");
        nativeTypeMetadata.Add(GetTypeName(result.typeId));

        // The type family comes from ToDataTypeFamily(typeId, columnKind), so a columnKind of 64
        // gives family 1 whatever the typeId is.
        EvdeFen.Sql.MetaInfo result_Meta = new EvdeFen.Sql.MetaInfo(i, blank_str, remarks, result.columnName, result.columnName, result.schemaName, result.aliasName, ToDataTypeFamily(result.typeId, result.columnKind),
            0, prec_scale[0], prec_scale[1], prec_scale[2], false, false, false, result.isNullable, false, false, false, null, null, nativeTypeMetadata);
      
        resultMeta.AddItem(result_Meta);
      }
      return resultMeta.ToArray();
    }

    /// <summary>
    /// Matches case-sensitively; a null schema makes StartsWith throw, so callers pass names read
    /// from the catalog.
    /// </summary>
    static bool IsSystemSchema(string schema) {
      // The first three constants are prefixes, so _SYS_BIC or SAP_XS_LM is a system schema, while
      // SYSX is not, because SYS is only matched exactly below.
      if (schema.StartsWith(SysPrefix) || schema.StartsWith(SapXsPrefix) || schema.StartsWith(XsAutoUserPrefix)) {
        return true;
      }
      // These five names must match exactly; SYS_DATABASES is listed on its own because no prefix
      // above covers it.
      if (schema.Equals(HanaXsBaseSchema) || schema.Equals(UisSchema) || schema.Equals(SapRestApiSchema) || schema.Equals(SysSchema) || schema.Equals(SysDatabasesSchema)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Returns three ints in the order ToColumnInfos passes them to MetaInfo; codes not listed keep
    /// the defaults {2000, 0, 0}.
    /// </summary>
    static int[] GetPrecisionAndScale(int sqlType, int length, int scale) {
      // The defaults are set first so every unmatched branch still returns a filled array.
      int[] prec_scale = new int[3];
      prec_scale[0] = 2000;
      prec_scale[1] = 0;
      prec_scale[2] = 0;

      if (1 == sqlType) {
        // Codes 1, 2 and 3 ignore length and scale and take both leading values from DefaultSizes,
        // the second derived from the first.
        prec_scale[0] = DefaultSizes.GetDisplaySize(10);
        prec_scale[1] = DefaultSizes.GetColumnSize(10, prec_scale[0]);
        prec_scale[2] = 0;
      } else if (2 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(10);
        prec_scale[1] = DefaultSizes.GetColumnSize(10, prec_scale[0]);
        prec_scale[2] = 0;
      } else if (3 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(11);
        prec_scale[1] = DefaultSizes.GetColumnSize(11, prec_scale[0]);
        prec_scale[2] = 0;
      } else if (4 == sqlType) {
        // Code 4 adds one to the length in slot 0, so length 19 gives {20, 19, 0}.
        prec_scale[0] = length + 1;
        prec_scale[1] = length;
        prec_scale[2] = 0;
      } else if (6 == sqlType) {
        // Codes 6 and 7 add length, scale and one in slot 0, so length 10 with scale 2 gives {13,
        // 10, 2}.
        prec_scale[0] = length + scale + 1;
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (5 == sqlType) {
        prec_scale[0] = length;
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (47 == sqlType) {
        prec_scale[0] = length;
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (7 == sqlType) {
        prec_scale[0] = length + scale + 1;
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (29 == sqlType || 30 == sqlType || 8 == sqlType || 10 == sqlType || 9 == sqlType || 11 == sqlType) {
        prec_scale[0] = length;
        prec_scale[1] = length;
        prec_scale[2] = 0;
      } else if (12 == sqlType) {
        prec_scale[0] = length;
        prec_scale[1] = 0;
        prec_scale[2] = 0;
      } else if (27 == sqlType) {
        prec_scale[0] = length;
        prec_scale[1] = 0;
        prec_scale[2] = 0;
      } else if (25 == sqlType) {
        prec_scale[0] = length;
        prec_scale[1] = 0;
        prec_scale[2] = 0;
      } else if (26 == sqlType) {
        prec_scale[0] = length;
        prec_scale[1] = 0;
        prec_scale[2] = 0;
      } else if (14 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(5);
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (15 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(17);
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (16 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(6);
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (61 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(5);
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (62 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(5);
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (63 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(5);
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (64 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(17);
        prec_scale[1] = length;
        prec_scale[2] = scale;
      } else if (75 == sqlType) {
        prec_scale[0] = DefaultSizes.GetDisplaySize(1);
        prec_scale[1] = 0;
        prec_scale[2] = 0;
      }

      // Codes 12, 25, 26 and 27 report the length only in slot 0, and the date and time codes take
      // slot 0 from DefaultSizes but keep length and scale.
      return prec_scale;
    }

    /// <summary>
    /// Linear search over TypeTable; rows sharing an id (-9, -10, 93) carry the same result value,
    /// so the first match gives the same answer as any other.
    /// </summary>
    static int MapTypeId(int hanaType) {
      // TypeTable.Length / TypeRowWidth is the row count, and i * TypeRowWidth + column indexes
      // into the flat array, so id 4 is found in row 12 and returns 11.
      for (int i = 0; i < TypeTable.Length / TypeRowWidth; i++) {
        if ((int)TypeTable[i*TypeRowWidth + TypeIdColumn] == hanaType){ return (int)TypeTable[i * TypeRowWidth + DataTypeColumn]; }
      }
      // -99 marks an id with no row in TypeTable; ReadColumns and ReadParameters pass it on
      // unchanged.
      return -99;
    }

    /// <summary>
    /// The size check comes before every type check, so size 64 always yields 1; otherwise type 47
    /// gives 7, type 14 gives 5, and unlisted types give 16.
    /// </summary>
    public static int ToDataTypeFamily(int type, int size) {
      // The argument is compared directly with 64; ToColumnInfos supplies columnKind here.
      if (size == 64) { return 1; }
      if (28 == type) { return 3; }
      if (1 == type) { return 2; }
      if (2 == type) { return 10;}
      if (3 == type) { return 11; }
      if (4 == type) { return 12; }
      if (6 == type) {return 15;}
      if (5 == type || 47 == type) { return 7;}
      if (7 == type) { return 8;}
      if (29 == type || 30 == type) { return 16;}
      if (12 == type || 13 == type) { return 1;}
      if (27 == type) { return 1;}
      if (25 == type) { return 16;}
      if (26 == type) { return 16; }
      if (51 == type) { return 16; }
      if (15 == type || 64 == type) { return 17; }
      if (14 == type || 63 == type) { return 5; }
      if (16 == type || 62 == type || 61 == type) { return 6; }
      if (75 == type) { return 1; }
      if (74 == type) { return 1; }
      // Unlisted codes, including 55 which GetTypeName names AlphaNum, fall into family 16, the
      // same family as the string codes 29 and 30.
      return 16;
    }

    /// <summary>
    /// typeName is read only for OtherType; every other decision uses sql alone, so INTEGER (4)
    /// gives 11 whatever the name is.
    /// </summary>
    public static int ToDataTypeCode(int sql, string typeName) {
      // The character group mixes named constants with bare codes (-15, -9, -16, 2011), and all of
      // them map to 16.
      if (JdbcTypeCodes.CharType == sql || -15 == sql || JdbcTypeCodes.VarCharType == sql || JdbcTypeCodes.LongVarCharType == sql || -9 == sql || -16 == sql || JdbcTypeCodes.ClobType == sql || 2011 == sql) {
        return 16;
      }
      if (JdbcTypeCodes.BooleanType == sql) {
        return 3;
      }
      if (JdbcTypeCodes.TinyIntType == sql) {
        return 2;
      }
      if (JdbcTypeCodes.SmallIntType == sql) {
        return 10;
      }
      if (JdbcTypeCodes.IntegerType == sql) {
        return 11;
      }
      if (JdbcTypeCodes.BigIntType == sql) {
        return 12;
      }
      if(JdbcTypeCodes.FloatType == sql || JdbcTypeCodes.RealType == sql) {
        return 15;
      }
      if (JdbcTypeCodes.DoubleType == sql) {
        return 8;
      }
      if(JdbcTypeCodes.DecimalType == sql) {
        return 7;
      }
      if (JdbcTypeCodes.BlobType == sql) {
        return 1;
      }
      if (JdbcTypeCodes.BinaryType == sql || JdbcTypeCodes.VarBinaryType == sql || JdbcTypeCodes.BlobType == sql) {
        return 1;
      }
      if(JdbcTypeCodes.TimeType == sql ) {
        return 17;
      }
      if (JdbcTypeCodes.DateType == sql) {
        return 5;
      }
      if (JdbcTypeCodes.TimestampType == sql) {
        return 6;
      }
      // OtherType maps to 1 only for ST_GEOMETRY or ST_POINT in any letter case; other names fall
      // through to 16.
      if (JdbcTypeCodes.OtherType == sql) {
        if (StringUtil.EqualsIgnoreCase(typeName, "ST_GEOMETRY") || StringUtil.EqualsIgnoreCase(typeName, "ST_POINT")) {
          return 1;
        }
      }
      // Codes not listed above, such as NumericType (2), BitType (-7) or NullType (0), also end up
      // here as 16.
      return 16;
    }

    /// <summary>
    /// Maps family codes back to HANA codes; for 3, 11 and 12 it inverts ToDataTypeFamily exactly,
    /// but 5 returns 63 even when the family came from 14.
    /// </summary>
    public static int ToHanaTypeCode(int systemType) {
      if (16 == systemType) {
        return 9;
      }
      if (3 == systemType) {
        return 28;
      }
      if (2 == systemType) {
        return 1;
      }
      if (10 == systemType) {
        return 2;
      }
      if (11 == systemType) {
        return 3;
      }
      if (12 == systemType) {
        return 4;
      }
      if (15 == systemType) {
        return 6;
      }
      if (8 == systemType) {
        return 7;
      }
      if (7 == systemType) {
        return 5;
      }
      if (17 == systemType) {
        return 64;
      }
      if (5 == systemType) {
        return 63;
      }
      if (6 == systemType) {
        return 62;
      }
      if (1 == systemType) {
        return 12;
      }

      // Unknown family codes default to 9, the same result as family 16.
      return 9;
    }

    /// <summary>
    /// Gives the display name stored in the native-type list of ToColumnInfos; codes not listed
    /// become String.
    /// </summary>
    static string GetTypeName(int hanaType) {
      if (1 == hanaType) {
        return "TinyInt";
      }
      if (28 == hanaType) {
        return "Boolean";
      }
      if (2 == hanaType) {
        return "SmallInt";
      }
      if (3 == hanaType) {
        return "Integer";
      }
      if (4 == hanaType) {
        return "BigInteger";
      }
      if (6 == hanaType) {
        return "Float";
      }
      if (5 == hanaType) {
        return "Decimal";
      }
      if (7 == hanaType) {
        return "Double";
      }
      if (29 == hanaType || 30 == hanaType) {
        return "String";
      }
      if (12 == hanaType) {
        return "Binary";
      }
      if (27 == hanaType) {
        return "Blob";
      }
      if (25 == hanaType) {
        return "Clob";
      }
      if (26 == hanaType) {
        return "NClob";
      }
      if (14 == hanaType) {
        return "Date";
      }
      if (15 == hanaType) {
        return "Time";
      }
      if (16 == hanaType) {
        return "TimeStamp";
      }
      // Codes 16, 61 and 62 all share the name TimeStamp, so the name alone does not tell them
      // apart.
      if (61 == hanaType) {
        return "TimeStamp";
      }
      if (62 == hanaType) {
        return "TimeStamp";
      }
      if (63 == hanaType) {
        return "DayDate";
      }
      if (64 == hanaType) {
        return "SecondTime";
      }
      if (47 == hanaType) {
        return "SmallDecimal";
      }
      if (55 == hanaType) {
        return "AlphaNum";
      }
      if (13 == hanaType) {
        return "VarBinary";
      }
      if (74 == hanaType) {
        return "Geometry";
      }
      if (75 == hanaType) {
        return "Point";
      }
      if (51 == hanaType) { return "Text"; }
      if (10 == hanaType) { return "Nvarchar"; }
      // Code 9, which ToHanaTypeCode returns for strings, also lands here and is named String.
      return "String";
    }

    /// <summary>
    /// Counts 64, 15, 17 and 18 as time codes, a wider set than GetTypeName names.
    /// </summary>
    public static bool IsTimeType(int hanaType) { return hanaType == 64 || hanaType == 15 || hanaType == 17 || hanaType == 18; }
    /// <summary>
    /// Only 14 and 63 count as dates here, while GetTypeName calls them Date and DayDate.
    /// </summary>
    public static bool IsDateType(int hanaType) { return hanaType == 14 || hanaType == 63; }
    /// <summary>
    /// Includes 19 and 20 besides the three codes GetTypeName names TimeStamp.
    /// </summary>
    public static bool IsTimestampType(int hanaType) { return hanaType == 62 || hanaType == 61 || hanaType == 16 || hanaType == 19 || hanaType == 20; }
    /// <summary>
    /// True for codes 1 to 4 and 40 to 43, and false for every other code, including 5 and 7, which
    /// ToDataTypeFamily also treats as numeric.
    /// </summary>
    public static bool IsNumericFamily(int hanaType) {
      switch (hanaType) {
      case 1:
      case 40:
      case 2:
      case 41:
      case 3:
      case 42:
      case 4:
      case 43:
        return true;
      }
      return false;
    }

    /// <summary>
    /// Column offsets for TypeTable rows; MapTypeId reads the id and result columns, and the name
    /// column is kept only as a label in each row.
    /// </summary>
    static readonly int TypeIdColumn = 0;
    static readonly int TypeNameColumn = 1;
    static readonly int DataTypeColumn = 2;
    static readonly int TypeRowWidth = 3;
    /// <summary>
    /// Flat array of {id, name, result} triples; the length must stay a multiple of TypeRowWidth,
    /// or the last partial row would be skipped by the MapTypeId loop.
    /// </summary>
    static readonly object[] TypeTable = new object[] {
            12, "VARCHAR", 16,
            -9, "NVARCHAR", 16,
            -9, "ALPHANUM", 16,
            -9, "SHORTTEXT", 16,
            -3, "VARBINARY", 1,
            -4, "BLOB", 1,
            -1, "CLOB", 16,
            -10, "NCLOB", 16,
            -10, "TEXT", 16,
            -10, "BINTEXT", 16,
            -6, "TINYINT", 2,
            5, "SMALLINT", 10,
            4, "INTEGER", 11,
            -5, "BIGINT", 12,
            3, "DECIMAL", 7,
            3000, "SMALLDECIMAL", 7,
            7, "REAL|FLOAT", 15,
            8, "DOUBLE", 8,
            91, "DATE", 5,
            92, "TIME", 17,
            93, "SECONDDATE", 6,
            93, "TIMESTAMP", 6,
            29812, "ST_GEOMETRY", 1,
            16, "BOOLEAN", 3,
            4711, "ARRAY", 1,
            -8, "NCHAR", 16,
            1, "CHAR", 16
        };
    /// <summary>
    /// Two UNION branches over table columns and view columns with eight ? placeholders, bound in
    /// order by ReadColumns; UNION drops duplicate rows and the result is ordered by schema, table
    /// and position.
    /// </summary>
    static readonly string ColumnQuery = "SELECT " +
    "SCHEMA_NAME AS TABLE_SCHEMA, " +
    "TABLE_NAME, " +
    "COLUMN_NAME, " +
    "POSITION AS ORDINAL_POSITION, " +
    "DATA_TYPE_ID, " +
    "CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE, " +
    "DEFAULT_VALUE AS COLUMN_DEFAULT, " +
    "IS_NULLABLE, " +
    "CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN LENGTH WHEN 'SMALLDECIMAL' THEN LENGTH ELSE NULL END AS NUMERIC_PRECISION, " +
    "CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN SCALE WHEN 'SMALLDECIMAL' THEN SCALE ELSE NULL END AS NUMERIC_SCALE, " +
    "CASE DATA_TYPE_NAME WHEN 'ALPHANUM' THEN LENGTH WHEN 'BLOB' THEN LENGTH WHEN 'CLOB' THEN LENGTH WHEN 'NCLOB' THEN LENGTH " +
        "WHEN 'NVARCHAR' THEN LENGTH WHEN 'SHORTTEXT' THEN LENGTH WHEN 'TEXT'THEN LENGTH " +
        "WHEN 'VARBINARY' THEN LENGTH WHEN 'VARCHAR' THEN LENGTH ELSE NULL END AS CHARACTER_MAXIMUM_LENGTH, " +
    "CASE DATA_TYPE_NAME WHEN 'DATE' THEN LENGTH WHEN 'TIME' THEN LENGTH WHEN 'TIMESTAMP' THEN LENGTH ELSE NULL END AS DATETIME_PRECISION, " +
    "CASE WHEN GENERATION_TYPE IS NOT NULL THEN TRUE ELSE FALSE END AS IS_AUTOINCREMENT, " +
    "COMMENTS AS COMMENTS " +
    "FROM SYS.TABLE_COLUMNS " +
    "WHERE ( SCHEMA_NAME = ? OR ? IS NULL ) AND ( TABLE_NAME = ?  OR ? IS NULL ) " +
    "UNION " +
    "SELECT " +
    "SCHEMA_NAME AS TABLE_SCHEMA, " +
    "VIEW_NAME AS TABLE_NAME, " +
    "COLUMN_NAME, " +
    "POSITION AS ORDINAL_POSITION, " +
    "DATA_TYPE_ID, " +
    "CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE, " +
    "DEFAULT_VALUE AS COLUMN_DEFAULT, " +
    "IS_NULLABLE, " +
    "CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN LENGTH WHEN 'SMALLDECIMAL' THEN LENGTH ELSE NULL END AS NUMERIC_PRECISION, " +
    "CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN SCALE WHEN 'SMALLDECIMAL' THEN SCALE ELSE NULL END AS NUMERIC_SCALE, " +
    "CASE DATA_TYPE_NAME WHEN 'ALPHANUM' THEN LENGTH WHEN 'BLOB' THEN LENGTH WHEN 'CLOB' THEN LENGTH WHEN 'NCLOB' THEN LENGTH " +
        "WHEN 'NVARCHAR' THEN LENGTH WHEN 'SHORTTEXT' THEN LENGTH WHEN 'TEXT'THEN LENGTH " +
        "WHEN 'VARBINARY' THEN LENGTH WHEN 'VARCHAR' THEN LENGTH ELSE NULL END AS CHARACTER_MAXIMUM_LENGTH, " +
    "CASE DATA_TYPE_NAME WHEN 'DATE' THEN LENGTH WHEN 'TIME' THEN LENGTH WHEN 'TIMESTAMP' THEN LENGTH ELSE NULL END AS DATETIME_PRECISION, " +
    "CASE WHEN GENERATION_TYPE IS NOT NULL THEN TRUE ELSE FALSE END AS IS_AUTOINCREMENT, " +
    "COMMENTS AS COMMENTS " +
    "FROM SYS.VIEW_COLUMNS " +
    "WHERE ( SCHEMA_NAME = ? OR ? IS NULL ) AND ( VIEW_NAME = ? OR ? IS NULL ) " +
    "ORDER BY TABLE_SCHEMA, TABLE_NAME, ORDINAL_POSITION";

    /// <summary>
    /// Same fourteen columns as ColumnQuery, taken through SYS.SYNONYMS, so each row carries the
    /// synonym's schema and name while the column details come from the target table or view.
    /// </summary>
    static readonly string SynonymColumnQuery = "SELECT " +
    "S.SCHEMA_NAME AS TABLE_SCHEMA, " +
    "SYNONYM_NAME AS TABLE_NAME, " +
    "COLUMN_NAME, " +
    "POSITION AS ORDINAL_POSITION, " +
    "DATA_TYPE_ID, " +
    "CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE, " +
    "DEFAULT_VALUE AS COLUMN_DEFAULT, " +
    "IS_NULLABLE, " +
    "CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN LENGTH WHEN 'SMALLDECIMAL' THEN LENGTH ELSE NULL END AS NUMERIC_PRECISION, " +
    "CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN SCALE WHEN 'SMALLDECIMAL' THEN SCALE ELSE NULL END AS NUMERIC_SCALE, " +
    "CASE DATA_TYPE_NAME WHEN 'ALPHANUM' THEN LENGTH WHEN 'BLOB' THEN LENGTH WHEN 'CLOB' THEN LENGTH WHEN 'NCLOB' THEN LENGTH " +
        "WHEN 'NVARCHAR' THEN LENGTH WHEN 'SHORTTEXT' THEN LENGTH WHEN 'TEXT'THEN LENGTH " +
        "WHEN 'VARBINARY' THEN LENGTH WHEN 'VARCHAR' THEN LENGTH ELSE NULL END AS CHARACTER_MAXIMUM_LENGTH, " +
    "CASE DATA_TYPE_NAME WHEN 'DATE' THEN LENGTH WHEN 'TIME' THEN LENGTH WHEN 'TIMESTAMP' THEN LENGTH ELSE NULL END AS DATETIME_PRECISION, " +
    "CASE WHEN GENERATION_TYPE IS NOT NULL THEN TRUE ELSE FALSE END AS IS_AUTOINCREMENT, " +
    "COMMENTS AS COMMENTS " +
    "FROM SYS.TABLE_COLUMNS C INNER JOIN SYS.SYNONYMS S ON C.TABLE_NAME = S.OBJECT_NAME AND C.SCHEMA_NAME =  S.OBJECT_SCHEMA " +
    "WHERE ( S.SCHEMA_NAME = ? OR ? IS NULL ) AND ( S.SYNONYM_NAME = ?  OR ? IS NULL ) " +
    "UNION " +
    "SELECT " +
    "S.SCHEMA_NAME AS TABLE_SCHEMA, " +
    "SYNONYM_NAME AS TABLE_NAME, " +
    "COLUMN_NAME, " +
    "POSITION AS ORDINAL_POSITION, " +
    "DATA_TYPE_ID, " +
    "CASE DATA_TYPE_NAME WHEN 'BINARY' THEN 'VARBINARY' WHEN 'CHAR' THEN 'VARCHAR' WHEN 'NCHAR' THEN 'NVARCHAR' ELSE DATA_TYPE_NAME END AS DATA_TYPE, " +
    "DEFAULT_VALUE AS COLUMN_DEFAULT, " +
    "IS_NULLABLE, " +
    "CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN LENGTH WHEN 'SMALLDECIMAL' THEN LENGTH ELSE NULL END AS NUMERIC_PRECISION, " +
    "CASE DATA_TYPE_NAME WHEN 'DECIMAL' THEN SCALE WHEN 'SMALLDECIMAL' THEN SCALE ELSE NULL END AS NUMERIC_SCALE, " +
    "CASE DATA_TYPE_NAME WHEN 'ALPHANUM' THEN LENGTH WHEN 'BLOB' THEN LENGTH WHEN 'CLOB' THEN LENGTH WHEN 'NCLOB' THEN LENGTH " +
        "WHEN 'NVARCHAR' THEN LENGTH WHEN 'SHORTTEXT' THEN LENGTH WHEN 'TEXT'THEN LENGTH " +
        "WHEN 'VARBINARY' THEN LENGTH WHEN 'VARCHAR' THEN LENGTH ELSE NULL END AS CHARACTER_MAXIMUM_LENGTH, " +
    "CASE DATA_TYPE_NAME WHEN 'DATE' THEN LENGTH WHEN 'TIME' THEN LENGTH WHEN 'TIMESTAMP' THEN LENGTH ELSE NULL END AS DATETIME_PRECISION, " +
    "CASE WHEN GENERATION_TYPE IS NOT NULL THEN TRUE ELSE FALSE END AS IS_AUTOINCREMENT, " +
    "COMMENTS AS COMMENTS " +
    "FROM SYS.VIEW_COLUMNS V INNER JOIN SYS.SYNONYMS S ON V.VIEW_NAME = S.OBJECT_NAME AND V.SCHEMA_NAME =  S.OBJECT_SCHEMA " +
    "WHERE ( S.SCHEMA_NAME = ? OR ? IS NULL ) AND ( S.SYNONYM_NAME = ? OR ? IS NULL ) " +
    "ORDER BY TABLE_SCHEMA, TABLE_NAME, ORDINAL_POSITION";

    /// <summary>
    /// GetCatalogs reads only the first selected column; the other two are fetched and not used.
    /// </summary>
    static readonly string CatalogQuery = "SELECT \"DATABASE_NAME\", \"DESCRIPTION\", \"ACTIVE_STATUS\" FROM \"SYS\".\"M_DATABASES\"";
    /// <summary>
    /// {0} prefixes only SYS.SCHEMAS, and DISTINCT over the UNION keeps each schema name once even
    /// when it holds both objects and synonyms.
    /// </summary>
    static readonly string SchemaQuery = "SELECT DISTINCT * FROM " +
    "(SELECT SCHEMA_NAME FROM {0}SYS.SCHEMAS " +
    "UNION SELECT SCHEMA_NAME FROM SYS.SYNONYMS)";

    /// <summary>
    /// {0} prefixes SYS.TABLES and {1} SYS.SYNONYMS; temporary tables are labeled by their
    /// temporary type, for example GLOBAL TEMPORARY, and only synonyms whose OBJECT_TYPE is TABLE
    /// are included.
    /// </summary>
    static readonly string TableQuery = "SELECT SCHEMA_NAME,TABLE_NAME, " +
    "CASE WHEN IS_TEMPORARY='TRUE' THEN CONCAT(TEMPORARY_TABLE_TYPE, ' TEMPORARY') " +
    "WHEN IS_SYSTEM_TABLE='TRUE' THEN 'SYSTEM TABLE' WHEN IS_USER_DEFINED_TYPE='TRUE' THEN 'USER DEFINED' ELSE 'TABLE' END AS TABLE_TYPE, COMMENTS " +
    "FROM {0}SYS.TABLES WHERE SCHEMA_NAME = @SchemaName " +
    "OR @SchemaName IS NULL " +
    "UNION " +
    "SELECT SCHEMA_NAME, SYNONYM_NAME AS TABLE_NAME, 'SYNONYM' AS TABLE_TYPE, '' AS COMMENTS FROM {1}SYS.SYNONYMS WHERE OBJECT_TYPE='TABLE' AND (SCHEMA_NAME = @SchemaName OR @SchemaName IS NULL)";

    /// <summary>
    /// Collapses VIEW_TYPE into labels such as CALC VIEW or COLUMN VIEW, falling back to VIEW;
    /// synonyms whose OBJECT_TYPE is VIEW are added with type SYNONYM and empty comments.
    /// </summary>
    static readonly string ViewQuery = "SELECT V.SCHEMA_NAME, V.VIEW_NAME, CASE WHEN V.VIEW_TYPE='HIERARCHY' THEN 'HIERARCHY VIEW' " +
    "WHEN V.VIEW_TYPE='JOIN' THEN 'JOIN VIEW' WHEN V.VIEW_TYPE='CALC' THEN 'CALC VIEW' WHEN V.VIEW_TYPE='OLAP' THEN 'OLAP VIEW' " +
    "WHEN V.IS_COLUMN_VIEW='TRUE' THEN 'COLUMN VIEW' ELSE 'VIEW' END AS VIEW_TYPE, COMMENTS " +
    "FROM {0}SYS.VIEWS V WHERE V.SCHEMA_NAME = @SchemaName OR @SchemaName IS NULL " +
     "UNION " +
    "SELECT SCHEMA_NAME, SYNONYM_NAME AS VIEW_NAME, 'SYNONYM' AS VIEW_TYPE, '' AS COMMENTS FROM {1}SYS.SYNONYMS WHERE OBJECT_TYPE='VIEW' AND (SCHEMA_NAME = @SchemaName OR @SchemaName IS NULL)";

    /// <summary>
    /// Selects four columns, and BuildProcedureQuery appends its WHERE clause after the table name,
    /// so this text must end with the FROM part.
    /// </summary>
    static readonly string FunctionQuery = "SELECT " +
    "SCHEMA_NAME, FUNCTION_NAME, DEFINITION, FUNCTION_TYPE FROM {0}SYS.FUNCTIONS";

    /// <summary>
    /// Joins table-type parameter columns to a grouped SYS.DATA_TYPES by type name to get a type
    /// id, and labels those rows TABLE_TYPE; the {0} and {1} slots take the WHERE clauses.
    /// </summary>
    static readonly string FunctionParameterQuery = "SELECT FP.SCHEMA_NAME AS SCHEMA_NAME, FP.FUNCTION_NAME AS FUNCTION_NAME, FP.FUNCTION_OID AS FUNCTION_ID, FP.PARAMETER_NAME AS PARAMETER_NAME, " +
    "FP.DATA_TYPE_NAME AS DATA_TYPE_NAME, FP.DATA_TYPE_ID as DATA_TYPE_ID, FP.LENGTH AS COLUMNSIZE, FP.SCALE AS SCALE, FP.POSITION AS ORDINAL, " +
    "FP.PARAMETER_TYPE AS PARAM_TYPE, FP.IS_NULLABLE AS IS_NULLABLE " +
    "FROM SYS.FUNCTION_PARAMETERS FP {0} " +
    "UNION " +
    "SELECT FPC.SCHEMA_NAME AS SCHEMA_NAME, FPC.FUNCTION_NAME AS FUNCTION_NAME, FPC.FUNCTION_OID AS FUNCTION_ID, FPC.COLUMN_NAME AS PARAMETER_NAME, " +
    "FPC.DATA_TYPE_NAME AS DATA_TYPE_NAME, DATA_TYPES.TYPE_ID AS DATA_TYPE_ID, FPC.LENGTH AS COLUMNSIZE, FPC.SCALE AS SCALE, FPC.POSITION AS ORDINAL, " +
    "'TABLE_TYPE' AS PARAM_TYPE, FPC.IS_NULLABLE AS IS_NULLABLE " +
    "FROM SYS.FUNCTION_PARAMETER_COLUMNS FPC " +
    "JOIN (SELECT TYPE_ID, TYPE_NAME FROM SYS.DATA_TYPES GROUP BY TYPE_ID, TYPE_NAME) AS DATA_TYPES ON FPC.DATA_TYPE_NAME = DATA_TYPES.TYPE_NAME " +
    "{1}";


    /// <summary>
    /// Used only by IsSystemSchema, where the first three are prefix-matched and the remaining five
    /// must match exactly.
    /// </summary>
    static readonly string SysPrefix = "_SYS";
    static readonly string SapXsPrefix = "SAP_XS";
    static readonly string XsAutoUserPrefix = "XSSQLCC_AUTO_USER";
    static readonly string HanaXsBaseSchema = "HANA_XS_BASE";
    static readonly string UisSchema = "UIS";
    static readonly string SapRestApiSchema = "SAP_REST_API";
    static readonly string SysSchema = "SYS";
    static readonly string SysDatabasesSchema = "SYS_DATABASES";

    /// <summary>
    /// One shared instance is passed to every SqlBuilder here, so the four parameterised query
    /// paths render their SQL with the same options.
    /// </summary>
    static readonly RebuildOptions QueryBuildOptions = new RebuildOptions("\"{0}\"", "@{0}", true, false, true, true, false, true);
    /// <summary>
    /// Named integer codes read by ToDataTypeCode and by GetProcedureColumns for its NullType
    /// fallback.
    /// </summary>
    internal sealed class JdbcTypeCodes {
      public static readonly int BitType = -7;
      public static readonly int TinyIntType = -6;
      public static readonly int SmallIntType = 5;
      public static readonly int IntegerType = 4;
      public static readonly int BigIntType = -5;
      public static readonly int FloatType = 6;
      public static readonly int RealType = 7;
      public static readonly int DoubleType = 8;
      public static readonly int NumericType = 2;
      public static readonly int DecimalType = 3;
      public static readonly int CharType = 1;
      public static readonly int VarCharType = 12;
      public static readonly int LongVarCharType = -1;
      public static readonly int DateType = 91;
      public static readonly int TimeType = 92;
      public static readonly int TimestampType = 93;
      public static readonly int BinaryType = -2;
      public static readonly int VarBinaryType = -3;
      public static readonly int LongVarBinaryType = -4;
      public static readonly int NullType = 0;
      public static readonly int OtherType = 1111;
      public static readonly int JavaObjectType = 2000;
      public static readonly int DistinctType = 2001;
      public static readonly int StructType = 2002;
      public static readonly int ArrayType = 2003;
      public static readonly int BlobType = 2004;
      public static readonly int ClobType = 2005;
      public static readonly int RefType = 2006;
      public static readonly int DataLinkType = 70;
      public static readonly int BooleanType = 16;
      public static readonly int RowIdType = -8;
    }
  }

}
