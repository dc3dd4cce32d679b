/*
 * Abstract query statement that decides how a statement is answered. The options are a schema-only
 * shortcut, an ExecSp or function-valued-table path, a SchemaInspector-built result, an automatic
 * cache, or the subclass's uncached execution. PrepareQuery fixes CacheMode before CreateResultSet
 * reads it, so SetCacheMode must run before preparation to override the default. CreateResultSet
 * tries its branches in order and returns from the first that applies, falling back to
 * ExecuteUncached. In the cache branch every source table is first copied through ReplicateTable.
 * A cloned, alias-rewritten copy of the statement is then run, and its metadata is renamed back to
 * the columns the caller asked for.
 */
using System;
using EvdeFen.Sql;
namespace SapHana.Metadata {
  internal   abstract   class   CachedQueryBase   :   QueryStatementBase
  {
    /// <summary>
    /// 0 means no mode chosen yet. PrepareQuery turns 0 into 1 or 2, and only 2 enables the
    /// replicate-and-read branch of CreateResultSet.
    /// </summary>
    protected   internal   int CacheMode;

    /// <summary>
    /// Fallback for CreateResultSet when no shortcut or cache branch returns a result.
    /// </summary>
    protected   internal   abstract   IResultSet   ExecuteUncached   (   )   ;

    /// <summary>
    /// A non-zero mode set here before PrepareQuery survives it, because PrepareQuery only picks a
    /// mode while the field is still 0.
    /// </summary>
    public   void   SetCacheMode   (  int   mode  )   {
      this.CacheMode   =   mode;
    }

    protected   internal   override   void   ValidateSource   (   )   {
      // The checks run only when the value 2 bit is set in abo(). A null U raises error 240 first,
      // so U.i() is never called on null; a false U.i() raises 201.
      if   (  (  this.abo   (   )    &   2	)    >   0   )   {
        if   (  this.U   ==   null	)   {
          throw   HanaErrorFactory.CreateException(  240	)   ;
        }
        if   (   !this.U.i(   )   )   {
          throw   HanaErrorFactory.CreateException(  201	)   ;
        }
      }
    }

    protected   internal   override   void   VerifyPermissions   (   )   {
      // RE() runs when U.ik() is false. A SELECT INTO is rejected only when l is set and U does
      // not permit that operation.
      if   (   !this.U.ik(   )   )   {
        this.RE(   )   ;
      }
      if   (  this.l   &&   this.f.GetStatementType   (   )    ==   StatementType.SELECTINTO   &&   !this.U.Do(  ProviderOperation.N	)   )   {
        throw   MessageFormatter.i  (  "SelectIntoStatement"  ,   "The provider does not allow the \"{0}\" operation."  ,   new   object[]   {  "SELECTINTO"  }  )  ;
      }
    }

    protected   internal   override   void   PrepareQuery   (   )   {
      // Example: with CacheMode 0, no GetDeleted clause and the autocache option true, the mode
      // becomes 2. Any GetDeleted clause or autocache false gives 1.
      if   (  this.CacheMode   ==   0	)   {
        if   (  this.f.GetGetDeleted   (   )    ==   null	&&   this.g.jT(  "autocache"  ,   false	)   )   {
          this.CacheMode   =   2;
        }
        else   {
          this.CacheMode   =   1;
        }
      }
      // The selected columns are rewritten before base preparation runs, so the base sees the
      // modified column list.
      if   (  this.f.GetSelect   (   )    !=   null	&&   this.f.GetSelect   (   )  .   GetColumns   (   )    !=   null	)   {
        new   SelectColumnsModifier   (   )  .   Modify   (  this.f  )   ;
      }
      // Base preparation is skipped when r.m() is true; the same test gates the
      // function-valued-table path in CreateResultSet.
      if   (   !  this.r.m(   )   )   {
        base.PrepareQuery   (   )   ;
      }
    }

    protected   internal   override   IResultSet   CreateResultSet   (   )   {
      // schemaOnly selects the first branch here and later also blocks the cache branch, which
      // runs only when it is false.
      bool   schemaOnly   =   QueryFlagChecker.m  (  this.I	)   ;
      if   (  schemaOnly	)   {
        // A function-valued table, found directly or under nested queries, goes to
        // ExecuteStoredProcedure only when the table is named ExecSp. A null result there falls
        // through to the later branches.
        if   (  HasFunctionValueTable   (  this.f.GetSelect   (   )   )   )   {
          if   (  this.f.GetSelect   (   )    !=   null	&&   this.f.GetSelect   (   )  .   GetTable   (   )    !=   null	&&   StringUtil.SD  (  "ExecSp"  ,   this.f.GetSelect   (   )  .   GetTable   (   )  .   GetName   (   )  )   )   {
            IResultSet   execResult   =   ExecuteStoredProcedure   (   )  ;
            if   (  execResult   !=   null	)   {
              return   execResult;
            }
          }
        }
        else   if   (   !     this.g.jx  (  EvdeFen.Sql.DbOptions.SupportSchemaOnlyQuery,   false   )  )   {
          // When schema-only queries are not supported, a SELECT with an empty table name is
          // accepted only if every column is a constant. It is then answered with a zero-column,
          // zero-row cached result whose options disable SourceResolvesFunctions, without running
          // anything.
          if   (  this.f.GetSelect   (   )    !=   null	&&   this.f.GetSelect   (   )  .   GetTableName   (   )  .   Equals   (  ""  )   )   {
            foreach   (EvdeFen.Sql.SqlColumn column in this.f.GetSelect   (   )  .   GetColumns   (   )   )   {
              if   (   !  EvdeFen.Sql.SqlUtilities.IsConstantColumn   (  column	)   )   {
                throw   MessageFormatter.i  (  "Core"  ,   MessageFormatter.i  (  "The table name is not specified."  ,   System.Array.Empty<object>(   )   )   ,   System.Array.Empty<object>(   )   )   ;
              }
            }
            IResultSet   emptyResult   =   new   ResultSetBuilder   (g,   null   )   .  W  (  new   EvdeFen.Sql.ColumnInfo[   0	]   ,   new   ItemList<ValueList>   (   )    )   .  L  (   )   ;
            ExecutionOptions   options   =   new   ExecutionOptions   (g,   null   ,   new   EvdeFen.Sql.ColumnInfo[   0	]   )   ;
            options.i  (  EvdeFen.Sql.DbOptions.SourceResolvesFunctions,   "Disable"  )   ;
            // The wrapper gets its metadata, options and the false flag before L() is called on
            // it.
            CachedResultBuilder   cachedResult   =   new   CachedResultBuilder  (g,   this.f.GetStatement   (   )  ,   emptyResult  )   ;
            cachedResult.B  (  new   MetadataAdapter  (  emptyResult.GetMetadata   (   )  )   )  ;
            cachedResult.y  (  options  )   ;
            cachedResult.v  (  false	)  ;
            cachedResult.L  (   )   ;
            return   cachedResult;
          }
          // For a named table, columns are resolved against metadata into ColumnMapper, so
          // metadata is produced without executing the query.
          EvdeFen.Sql.SqlParser   parser   =   this.f;

          {
          // The mapper receives the FlexibleSchema option, whether the statement is a join, and
          // U.Bf() before any column is resolved into it.
          ColumnMapper   mapper   =   new   ColumnMapper  (g.jx  (  EvdeFen.Sql.DbOptions.FlexibleSchema,   false   )  )   ;
          mapper.K  (  parser.GetStatement   (   )  .  IsJoinQuery   (   )  )   ;
          mapper.P  (  this.U.Bf(   )  )   ;

          EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>   columns   =   parser.GetStatement   (   )  .  GetColumns   (   )  ;

          // Register column objects in the SQLQuery.
          {
            ColumnResolver   resolver   =   this.q  (g,   parser.GetStatement   (   )  )   ;

            // Columns are resolved in order, and the first error recorded by the mapper is thrown
            // at once, leaving later columns unresolved.
            for   (   int   i   =   0	;   i   <   columns.Size   (   )  ;   i  ++   )   {
              resolver.O  (  columns.Get   (  i  )   ,   mapper   )  ;

              if   (  mapper.P   (   )   !=   null	)   {
                throw   mapper.P   (   )  ;
              }
            }

            // With j null, an empty result carrying the mapped metadata is returned; otherwise the
            // builder's u call also receives the parser and j.
            if   (  this.j   ==   null	)   {
              return   new   ResultSetBuilder   (U,   null   )   .  W  (  mapper.K   (   )  .  G   (   )  ,   new   ItemList<ValueList>   (   )    )   .  L  (   )   ;
            }
            else   {
              // ExecSp over the local DB engine will fail unless statement
              // parameters have already been bound, so make sure to bind them.
              return   new   ResultSetBuilder   (g,   null   )   .  u  (  parser,   mapper.K   (   )  ,   null	,   this.j  )   ;
            }
          }
          }
        }
      }
      // if none of our optimizations are applicable, execute the query as normal.
      if   (   !  this.r.m(   )   &&   IsFunctionValueTableQuery   (  this.f	)   )   {
        // Reached when r.m() is false and the top-level SELECT reads a function-valued table. The
        // statement is created through DataAccessor, stored in P, and executed with izg and the
        // limit from t().
        EvdeFen.Sql.IDataAccess   dataAccess   =   new   DataAccessor   (this.U,   this.g.TS   (   )   )  ;
        this.P   =   dataAccess.CreateStatement  (  new   EvdeFen.Sql.SQLQuery  (  this.f,   this.W   (   )  ,   null	,   null	)   )  ;
        return   dataAccess.ExecuteQuery  (  this.P,   this.izg,   this.t   (   )  )  ;
      }
      // When p is set, the asterisk-expanded statement is answered through SchemaInspector, given
      // base.m, instead of being sent to the provider.
      if   (  this.p	)   {
        EvdeFen.Sql.SqlParser   expandedParser   =   this.GetExpandedParser   (   )  ;
        SchemaInspector   inspector   =   new   SchemaInspector   (g,   expandedParser.GetStatement   (   )  ,   new   ItemList3   <  ConnectionInfo   >   (   )  )  ;
        inspector.ajZ  (  base.m	)   ;
        return   new   ResultSetBuilder   (g,   inspector  )  .  e  (  new   FormulaBuilder   (   )  ,   expandedParser.GetStatement   (   )  ,   true	)  .  L  (   )   ;
      }

      // The schema name falls back to UserViews when StringUtil.aYV is true for the connection
      // property. Any table in that schema keeps the statement out of the cache branch below.
      string   userViewsSchema   =   this.U.GetConnectionProperty  (  "UserViewsSchemaName"  )   ;
      if   (  StringUtil.aYV  (  userViewsSchema  )   )   {
        userViewsSchema   =   "UserViews";
      }
      CachedQueryBase.SchemaMatchVisitor   schemaVisitor   =   new   CachedQueryBase.SchemaMatchVisitor  (userViewsSchema)   ;
      schemaVisitor.Modify  (  this.f  )   ;

      // The cache branch needs a non-schema-only statement, no user-views table and CacheMode 2,
      // which PrepareQuery sets when autocache is on and there is no GetDeleted clause.
      if   (  !schemaOnly   &&   !schemaVisitor.IsMatched   (   )   &&   this.CacheMode   ==   2	)   {
        // Get and resolve the source tables for the query. 
        EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>   sourceTables   =   EvdeFen.Sql.SqlUtilities.GetSourceTables  (  this.f.GetStatement   (   )  )  ;
        // All source tables are replicated before anything is read. A failure on any table is
        // rethrown with the AutoCache advice and the original exception attached.
        try   {
          for   (   int   i   =   0	;   i   <   sourceTables.Size   (   )  ;   i  ++   )   {
            this.ReplicateTable   (  sourceTables.Get  (  i  )  )  ;
          }
        }   catch   (  Exception   ex  )   {
          throw   MessageFormatter.G  (  "QueryStatement"  ,   "AutoCache execution failed. Please delete the cache data or disable AutoCache and try again. Error:{0}"  ,   ex,   new   object[]   {  StringUtil.aMI  (  ex  )  }  )  ;
        }

        // Create a statement to read from the data we just inserted.
        CacheQueryExecutor   cacheExecutor   =   new   CacheQueryExecutor   (  )  ;

        // Clone the parser so we don't poison the result set.
        EvdeFen.Sql.SqlParser   clonedParser   =   (EvdeFen.Sql.SqlParser)   this.f.Clone   (   )  ;

        CacheOptions   cacheOptions   =   CacheOptions.O  (  g.Td   (   )  ,   null	,   null	)  ;

        //this will be used to track our tables' columns
        int   tableCount   =   sourceTables.Size   (   )  ;
        // aliasMap maps a key built from the table's full name plus the column in brackets, passed
        // through aYk, to a generated alias. aliasColumns maps that alias back to the column's
        // metadata, so the loop further down can restore original names. Example: column ID of
        // table T gives a key from T[ID].
        IndexMap<string,string>   aliasMap   =   new   IndexMap<string,string>   (   )  ;
        IndexMap<string,EvdeFen.Sql.ColumnInfo>   aliasColumns   =   new   IndexMap<string,EvdeFen.Sql.ColumnInfo>   (   )  ;
        ColumnDependencyTracker   dependencyTracker   =   new   ColumnDependencyTracker   (   )  ;


        // Loop on the sources in the SQL statement.
        for   (   int   i   =   0	;   i   <   tableCount;   i  ++   )   {
          EvdeFen.Sql.SqlTable   table   =   sourceTables.Get  (  i  )  ;

          // Get column metadata for this physical table
          ColumnList   tableColumns   =   AuthModeChecker.A  (g,   table.GetCatalog   (   )  ,   table.GetSchema   (   )  ,   table.GetName   (   )  )  ;

          // Each column of each source table gets an alias, and both the plain reference and its
          // alias are registered with the dependency tracker, so references elsewhere in the clone
          // can be rewritten.
          for   (   int   columnCount   =   tableColumns.R   (   )  ,   columnIndex   =   0	;   columnIndex   <   columnCount;   columnIndex  ++   )   {
            EvdeFen.Sql.ColumnInfo   column   =   tableColumns.ajU  (  columnIndex  )  ;
            string   alias   =   ColumnAliasGenerator.L  (  aliasMap,   table,   column.GetColumnName   (   )  ,   cacheOptions.V,   !cacheOptions.jub   )  ;
            string   key   =   StringUtil.aYk  (   (   (  table.GetFullName   (   )  +   "["  )   +   column.GetColumnName   (   )  )   +   "]"  )  ;

            // Map table.column to shortComputedColumnAlias
            aliasMap.v  (  key,   alias   )  ;

            aliasColumns.v  (  alias,   column  )  ;


            // Handle column name references for this column in other statement parts.
            dependencyTracker.K  (  table.GetCatalog   (   )  ,   table.GetSchema   (   )  ,   table.GetName   (   )  ,   column.GetColumnName   (   )  )  ;
            dependencyTracker.q  (  table.GetCatalog   (   )  ,   table.GetSchema   (   )  ,   table.GetName   (   )  ,   column.GetColumnName   (   )  ,   alias   )  ;
          }
        }

        // The order here matters a lot, because statement elements may reference the columns
        // of the select statement. Execute the column reference modification first.
        dependencyTracker.Modify  (  clonedParser  )  ;

        // The rewriter only touches the clone, so f keeps the caller's column list that is used
        // for naming the output below.
        QueryRewriter   rewriter   =   new   QueryRewriter   (   )  ;
        rewriter.K  (  1	)  ;
        rewriter.Modify  (  clonedParser  )  ;

        // Execute our statement to retrieve the data.
        cacheExecutor.H  (  this.U  )  ;
        cacheExecutor.aar  (  clonedParser  )  ;
        cacheExecutor.B  (  1	)  ;
        cacheExecutor.abx   (   )  ;

        cacheExecutor.v  (  g.ll  (  false	)  )  ;

        IResultSet   cachedResults   =   cacheExecutor.aad  (  this.izg  )   ;

        // Construct incoming column metadata
        EvdeFen.Sql.ColumnInfo[]   sourceMetadata   =   cachedResults.GetMetadata   (   )  ;
        // Output entry i takes its name from column i of the caller's statement, asterisk-expanded
        // when needed. The cached result and the statement's column list are therefore paired
        // purely by position.
        EvdeFen.Sql.ColumnInfo[]   outputMetadata   =   new   EvdeFen.Sql.ColumnInfo[sourceMetadata.Length   ]  ;

        // For each column, check for a computed column alias and, on success, change 
        // the name to the outgoing alias.
        EvdeFen.Sql.SqlParser   outputParser   =   this.f;
        if   (   this.f.GetSelect   (   )    !=   null	&&   this.f.GetSelect   (   )  .   IsAsteriskQuery   (   )   )   {
          outputParser   =   AsteriskExpander.m  (  this.f,   this  )   ;
        }
        EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>   outputColumns   =   outputParser.GetStatement   (   )  .  GetColumns   (   )  ;
        for   (   int   i   =   0	;   i   <   sourceMetadata.Length;   i  ++   )   {
          EvdeFen.Sql.SqlColumn   column   =   outputColumns.Get  (  i  )  ;
          EvdeFen.Sql.ColumnInfo   sourceInfo   =   sourceMetadata   [  i]   ;
          // A result column whose name is a generated alias gets the original table name and
          // cached column metadata. Otherwise the result's own metadata is kept with no table
          // name. Either way the reported name is the column alias when present, else the column
          // name.
          EvdeFen.Sql.ColumnInfo   cachedInfo   =   aliasColumns.i  (  sourceInfo.GetColumnName   (   )  )  ;

          if   (  cachedInfo   ==   null	)   {
            string   name   =   column.HasAlias   (   )   ?   column.GetAlias   (   )   :   column.GetColumnName   (   )  ;
            outputMetadata   [  i]   =   EvdeFen.Sql.MetaInfo.CreateFrom  (  i,   null	,   null	,   column.GetColumnName   (   )  ,   name,   sourceInfo   )  ;
          }   else   {
            string   name   =   column.HasAlias   (   )   ?   column.GetAlias   (   )   :   column.GetColumnName   (   )  ;
            // The table alias is the statement column's table alias when it has a table, else the
            // cached table name.
            string   tableAlias   =   column.GetTable   (   )   ==   null	?   cachedInfo.GetTableName   (   )   :   column.GetTable   (   )  .   GetAlias   (   )  ;
            outputMetadata   [  i]   =   EvdeFen.Sql.MetaInfo.CreateFrom  (  i,   cachedInfo.GetTableName   (   )  ,   tableAlias,   column.GetColumnName   (   )  ,   name,   cachedInfo   )  ;
          }
        }

        // return a query results object that has any tableName@columnAlias column aliases fixed
        return   new   CachedResultSet   (g,   cachedResults,   outputMetadata  )  ;
      }

      // Also reached when schemaOnly is true but none of its shortcuts returned, since the cache
      // branch never runs in that case.
      return   this.ExecuteUncached   (   )  ;
    }

    public  override   void   ApplyStatement   (  EvdeFen.Sql.SqlParser   parser  )   {
      base.ApplyStatement   (  parser	)   ;
    }

    /// <summary>
    /// Runs one replicate statement for a table through CacheReplicator on U. When U.y returns an
    /// empty array for the table, jnt.D is set. CacheTolerance defaults to 600, and jnt.B and jnt.f
    /// fall back to values from g.Tc() when aYV is true for them. The run gets an empty parameter
    /// collection.
    /// </summary>
    private   void   ReplicateTable   (  EvdeFen.Sql.SqlTable   table  )   {
      EvdeFen.Sql.SqlBuilder   builder   =   EvdeFen.Sql.SqlBuilder.  CreateBuilder   (   )  ;
      EvdeFen.Sql.SqlReplicateStatement   statement   =   new   EvdeFen.Sql.SqlReplicateStatement  (null)  ;
      statement.  SetTable  (  table	)  ;
      builder.  SetStatement  (  statement	)  ;

      CacheReplicator   replicator   =   new   CacheReplicator  (  false	)  ;
      replicator.H  (  this.U   )  ;
      replicator.aar  (  EvdeFen.Sql.SqlParser.  Parse  (  builder.Build   (   )  )  )  ;
      replicator.B  (  1	)  ;
      replicator.abx   (   )  ;
      if   (  this.U.y  (  table.GetCatalog   (   )  ,   table.GetSchema   (   )  ,   table.GetName   (   )  )  .Length	==   0	&&   replicator.jnt   !=   null	)   {
        replicator.jnt.D   =   true;
      }
      replicator.p   =   this.g.jp  (  "CacheTolerance"  ,   600   )  ;
      if   (  replicator.jnt   !=   null	&&   StringUtil.aYV  (  replicator.jnt.B   )   )   {
        replicator.jnt.B   =   this.g.Tc  (   )  .  y   (   )  ;
      }
      if   (  replicator.jnt   !=   null	&&   StringUtil.aYV  (  replicator.jnt.f   )   )   {
        replicator.jnt.f   =   this.g.Tc  (   )  .  G   (   )  ;
      }
      replicator.aad  (  new   EvdeFen.Sql.QueryParameterCollection  (   )   )  ;
    }

    protected   internal   EvdeFen.Sql.SqlParser   GetExpandedParser   (   )   {
      return   this.ExpandAsteriskParser  (  null	)  ;
    }

    /// <summary>
    /// abT() runs first. f is then returned unchanged unless its SELECT uses an asterisk, in which
    /// case the parser produced by AsteriskExpander is returned.
    /// </summary>
    protected   internal   EvdeFen.Sql.SqlParser   ExpandAsteriskParser   (  string   name  )   {
      this.abT   (   )   ;

      EvdeFen.Sql.SqlParser   parser   =   this.f;
      if   (   this.f.GetSelect   (   )    !=   null	&&   this.f.GetSelect   (   )  .   IsAsteriskQuery   (   )   )   {
        parser   =   AsteriskExpander.m  (  this.f,   this  )   ;
      }
      return   parser;
    }

    /// <summary>
    /// For an ExecSp function-valued table, the first argument is converted through
    /// TableFunctionExecutor.J and stored in j; an ExecSp call with no arguments throws. In every
    /// other case j keeps its earlier value.
    /// </summary>
    private   IResultSet   ExecuteStoredProcedure   (   )   {
      if   (  this.f.GetSelect   (   )    !=   null	)   {
        EvdeFen.Sql.SqlTable   table   =   this.f.GetSelect   (   )  .   GetTable   (   )  ;
        if   (  table   !=   null	&&   table.IsFunctionValueTable   (   )   &&   StringUtil.SD  (  "ExecSp"  ,   table.GetName   (   )  )   )   {
          EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>   values   =   table.GetTableValueFunction   (   )  .  GetValues   (   )  ;
          if   (  values   !=   null	&&   values.Size   (   )   >   0	)   {
            this.j   =   TableFunctionExecutor.J  (  values.Get  (  0	)  )  ;
          }   else   {
            throw   MessageFormatter  .i  (  "ExecSP",   "There are no parameters specified in the ExecSP TableValueFunction."  ,   System.Array.Empty<object>(   )  )  ;
          }
        }
      }
      return   TableFunctionExecutor.L  (  this.U,   this.f,   this.j  )  ;
    }

    /// <summary>
    /// Follows nested query tables through GetQuery down to the first non-nested table, and is true
    /// only if that table is function-valued. A null statement or missing table yields false.
    /// </summary>
    private   static   bool   HasFunctionValueTable   (  EvdeFen.Sql.SqlQueryStatement   statement  )   {
      if   (  statement   !=   null	)   {
        EvdeFen.Sql.SqlTable   table   =   statement.  GetTable   (  )  ;
        if   (  table   !=   null	)   {
          if   (  table.IsNestedQueryTable   (  )  )   {
            return   CachedQueryBase.  HasFunctionValueTable   (  table.  GetQuery   (  )  )  ;
          }   else   {
            if   (  table.IsFunctionValueTable   (  )  )   {
              return   true	;
            }
          }
        }
      }
      return   false;
    }

    /// <summary>
    /// Unlike HasFunctionValueTable, this checks only the top-level SELECT table and never descends
    /// into nested queries.
    /// </summary>
    private   static   bool   IsFunctionValueTableQuery   (  EvdeFen.Sql.SqlParser   parser  )   {
      if   (  parser.  GetSelect   (  )   !=   null	)   {
        EvdeFen.Sql.SqlTable   table   =   parser.  GetSelect   (  )  .  GetTable   (  )  ;
        if   (  table   !=   null	&&   table.  IsFunctionValueTable   (  )  )   {
          return   true;
        }
      }
      return   false	;
    }

    protected	CachedQueryBase   (  )  {
    }

    /// <summary>
    /// Walks the statement's tables and records whether any schema equals the given name per
    /// StringUtil.SD. Once matched is set, it stays true for the rest of the walk.
    /// </summary>
    internal   sealed   class   SchemaMatchVisitor   :   EvdeFen.Sql.SqlModifier
    {
      private bool matched;
      private string schemaName;

      internal static char[] Delimiters;

      // Methods
      public   SchemaMatchVisitor   (  string   schema  )   {
        this.schemaName   =   schema;
        this.matched   =   false	;
      }

      public   bool   IsMatched     (   )    {
        return   this.matched;
      }

      /// <summary>
      /// The base Visit is still called after recording, so traversal continues through the rest of
      /// the statement.
      /// </summary>
      protected  override   EvdeFen.Sql.SqlTable   Visit     (  EvdeFen.Sql.SqlTable   table  )    {
        if  (  StringUtil.SD(  table.GetSchema   (   )  ,   this.schemaName  )   )  {
          this.matched=true;
        }
        return   base.Visit  (  table  )   ;
      }
    }
  }
}
